/*
 * Fault types for service errors. Fault is a data-contract base carrying a Message, and
 * ServerFaultException<T> wraps one in an ordinary exception. ServiceFaultException<T> wraps one
 * in the WCF FaultException<T> so it travels as the fault detail. The static Create helpers let
 * the generic type be inferred from the fault instance.
 */
namespace ZalraVo.Common
{
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    [DataContract]
    public abstract class Fault : IExtensibleDataObject
    {
        /// <summary>
        /// IExtensibleDataObject keeps data members this contract does not know across a round
        /// trip; the field is excluded from binary serialization.
        /// </summary>
        [NonSerialized]
        private ExtensionDataObject theData;

        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// The new fault's Message is whatever T's constructor leaves, so the exception's Message
        /// may be null.
        /// </summary>
        public static ServerFaultException<T> CreateException<T>() where T : Fault, new()
        {
            return new ServerFaultException<T>(new T());
        }

        public virtual ExtensionDataObject ExtensionData
        {
            get { return theData; }
            set { theData = value; }
        }
    }

    public abstract class ServerFaultException : Exception
    {
        /// <summary>
        /// Reads the text from the current details on each call, so a Message changed on Details
        /// later shows here; the text given to the base constructor is not returned.
        /// </summary>
        public override string Message { get{ var d = DetailsObject; return d != null? d.Message: string.Empty;} }

        public static ServerFaultException<T> Create<T>(T fault) where T : Fault, new()
        {
            return new ServerFaultException<T>(fault);
        }

        public override string ToString()
        {
            var d = DetailsObject;
            // Example: a fault of type DiskFault with Message "full" gives
            // ServerFaultException<DiskFault>(full), with no stack trace or inner exception.
            return d != null ? "ServerFaultException<" + d.GetType().Name + ">(" + Message + ")" : "ServerFaultException<null>()";
        }

        public ServerFaultException()
        {
        }

        public ServerFaultException(string message) : base(message)
        {
        }

        public ServerFaultException(string message, Exception ex)
            : base(message, ex)
        {
        }

        public abstract Fault DetailsObject { get; }
    }

    public class ServerFaultException<T> : ServerFaultException where T : Fault, new()
    {
        public ServerFaultException()
        {
            Details = new T();
        }

        public ServerFaultException(string message)
            : base(message)
        {
            Details = new T();
            Details.Message = message;
        }

        public ServerFaultException(T details)
            : base(details.Message)
        {
            this.Details = details;
        }

        public ServerFaultException(string message, Exception ex)
            : base(message, ex)
        {
            Details = new T();
            Details.Message = message;
        }

        public ServerFaultException(T details, Exception ex)
            : base(details.Message, ex)
        {
            this.Details = details;
        }

        public T Details { get; private set; }

        public override Fault DetailsObject
        {
            get { return Details; }
        }
    }

    public class ServiceFaultException<T> : FaultException<T> where T : Fault, new()
    {
        public ServiceFaultException() : base(new T())
        {
        }

        public ServiceFaultException(T details) : base(details)
        {
        }

        /// <summary>
        /// The text becomes the fault reason only; the new T's Message is not set here.
        /// </summary>
        public ServiceFaultException(string message) : base(new T(), message)
        {
        }

        public ServiceFaultException(T details, string message) : base(details, message)
        {
        }
    }

    public static class ServiceFaultException
    {
        public static ServiceFaultException<T> Create<T>(T fault) where T : Fault, new()
        {
            return new ServiceFaultException<T>(fault);
        }
    }

}
