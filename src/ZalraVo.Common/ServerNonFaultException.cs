/*
 * Exceptions that carry a Fault. ServerNonFaultException<T> is an ordinary exception holding the
 * fault as Details. ServiceNonFaultException<T> derives from the WCF FaultException<T> so the
 * fault travels as its detail. Static Create helpers infer T from the instance.
 */
namespace ZalraVo.Common
{
    using System;
    using System.ServiceModel;

    /// <summary>
    /// Unlike ServerFaultException, Message and ToString are not overridden. Message is the text
    /// captured at construction, and later edits to Details.Message do not change it.
    /// </summary>
    public abstract class ServerNonFaultException : Exception
    {
        public static ServerNonFaultException<T> Create<T>(T fault) where T : Fault, new()
        {
            return new ServerNonFaultException<T>(fault);
        }

        public ServerNonFaultException()
        {
        }

        public ServerNonFaultException(string message) : base(message)
        {
        }

        public ServerNonFaultException(string message, Exception ex) : base(message, ex)
        {
        }

        public abstract Fault DetailsObject { get; }
    }

    public class ServerNonFaultException<T> : ServerNonFaultException where T : Fault, new()
    {
        /// <summary>
        /// With no text, Message is the default Exception message and Details.Message stays as T's
        /// constructor left it.
        /// </summary>
        public ServerNonFaultException()
        {
            Details = new T();
        }

        public ServerNonFaultException(string message) : base(message)
        {
            Details = new T();
            Details.Message = message;
        }

        /// <summary>
        /// A null details throws NullReferenceException while its Message is read for the base
        /// constructor.
        /// </summary>
        public ServerNonFaultException(T details) : base(details.Message)
        {
            Details = details;
        }

        public ServerNonFaultException(string message, Exception ex) : base(message, ex)
        {
            Details = new T();
            Details.Message = message;
        }

        public ServerNonFaultException(T details, Exception ex) : base(details.Message, ex)
        {
            Details = details;
        }

        public T Details { get; private set; }
        public override Fault DetailsObject { get { return Details; } }
    }

    public class ServiceNonFaultException<T> : FaultException<T> where T : Fault, new()
    {
        public ServiceNonFaultException() : base(new T())
        {
        }

        public ServiceNonFaultException(T details) : base(details)
        {
        }

        public ServiceNonFaultException(string message) : base(new T(), message)
        {
        }

        public ServiceNonFaultException(T details, string message) : base(details, message)
        {
        }
    }

    public static class ServiceNonFaultException
    {
        public static ServiceNonFaultException<T> Create<T>(T fault) where T : Fault, new()
        {
            return new ServiceNonFaultException<T>(fault);
        }
    }

}
