/*
 * A service behavior attribute that creates one error handler from the type given on the attribute
 * and adds it to the error handler list of every channel dispatcher of the host when dispatch
 * behaviors are applied. AddBindingParameters and Validate do nothing.
 */
using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.Collections.ObjectModel;
using System.ServiceModel;

namespace ZalraVo.Common.WCF
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ErrorHandlerAttribute : Attribute, IServiceBehavior
    {
        public ErrorHandlerAttribute(Type handler)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");

            HandlerType = handler;
        }

        public Type HandlerType { get; set; }

        IErrorHandler CreateHandler()
        {
            try
            {
                // HandlerType needs a public parameterless constructor and must implement
                // IErrorHandler; any failure, including the cast, is rethrown as an Exception with
                // the cause as its inner exception.
                return (IErrorHandler)Activator.CreateInstance(HandlerType);
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot create error handler: " + ex.Message, ex);
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // A single handler instance is created here and shared by all dispatchers.
            IErrorHandler handler = CreateHandler();

            foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                ChannelDispatcher channelDispatcher = channelDispatcherBase as ChannelDispatcher;
                channelDispatcher.ErrorHandlers.Add(handler);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
