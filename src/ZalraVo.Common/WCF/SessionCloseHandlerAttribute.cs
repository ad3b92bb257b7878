/*
 * A WCF service behavior, applied as a class attribute, that registers an input-session shutdown
 * handler of a configured type. When the host applies dispatch behaviors, one handler instance is
 * created from HandlerType and added to every endpoint dispatcher of every channel dispatcher, so
 * all endpoints share that single instance.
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
    public class SessionCloseHandlerAttribute : Attribute, IServiceBehavior
    {
        public SessionCloseHandlerAttribute(Type handler)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");

            HandlerType = handler;
        }

        public Type HandlerType{get; set;}

        private IInputSessionShutdown CreateHandler()
        {
            try
            {
                // The type needs a public parameterless constructor and must implement
                // IInputSessionShutdown; a failure of either is rethrown wrapped, with the
                // original as the inner exception.
                return (IInputSessionShutdown)Activator.CreateInstance(HandlerType);
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot create error handler: " + ex.Message, ex);
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
                                         Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // The handler is created once here, so changing HandlerType afterwards doesn't reach a
            // host whose behaviors were already applied.
            var handler = CreateHandler();

            foreach (var cd in serviceHostBase.ChannelDispatchers)
            {
                var endpoints = (cd as ChannelDispatcher).Endpoints;
                foreach (EndpointDispatcher ed in endpoints)
                {
                    ed.DispatchRuntime.InputSessionShutdownHandlers.Add(handler);
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
