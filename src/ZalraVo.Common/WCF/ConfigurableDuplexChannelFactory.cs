/*
 * Builds a duplex WCF channel factory whose endpoint settings come from a configuration file given
 * by path. Each constructor stores that path before calling InitializeEndpoint, because the base
 * then calls the overridden CreateDescription, which opens the mapped file and reads it.
 * CreateDescription picks a client endpoint element for the contract. It fills in binding, address
 * and behaviors only where the description lacks them, using CreateBinding, GetIdentity and
 * AddBehaviors.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace ZalraVo.Common.WCF
{
    public class ConfigurableDuplexChannelFactory<T> : DuplexChannelFactory<T>
    {
        private string configurationPath;
        /// <summary>
        /// Set only by the constructor taking a string and an EndpointAddress, which the (string,
        /// string) constructor also reaches. Otherwise it stays null, which turns off scheme
        /// matching in CreateDescription.
        /// </summary>
        private string address;

        public ConfigurableDuplexChannelFactory(string configurationPath)
            : base(typeof(T))
        {
            this.configurationPath = configurationPath;

            // Passes no name and no address, so the endpoint is whatever CreateDescription finds
            // for the contract in the file.
            base.InitializeEndpoint((string)null, null);
        }

        public ConfigurableDuplexChannelFactory(Binding binding, string configurationPath)
            : this(binding, (EndpointAddress)null, configurationPath)
        {
        }

        public ConfigurableDuplexChannelFactory(ServiceEndpoint serviceEndpoint, string configurationPath)
            : base(typeof(T))
        {
            this.configurationPath = configurationPath;

            this.InitializeEndpoint(serviceEndpoint);
        }

        public ConfigurableDuplexChannelFactory(string address, string configurationPath)
            : this(address, null, configurationPath)
        {
        }

        public ConfigurableDuplexChannelFactory(Binding binding, EndpointAddress endpointAddress, string configurationPath)
            : base(typeof(T))
        {
            this.configurationPath = configurationPath;
            
            this.InitializeEndpoint(binding, endpointAddress);
        }

        public ConfigurableDuplexChannelFactory(Binding binding, string remoteAddress, string configurationPath)
            : this(binding, new EndpointAddress(remoteAddress), configurationPath)
        {
        }

        public ConfigurableDuplexChannelFactory(string address, EndpointAddress endpointAddress, string configurationPath)
            : base(typeof(T))
        {
            this.configurationPath = configurationPath;
            this.address = address;

            this.InitializeEndpoint(address, endpointAddress);
        }

        protected override ServiceEndpoint CreateDescription()
        {
            ServiceEndpoint serverEndpoint = base.CreateDescription();
            // Only the net.pipe and net.tcp prefixes take part in matching; any other address, or
            // none, falls back to the first element for the contract.
            bool addressIsPipe = address != null && address.StartsWith("net.pipe://");
            bool addressIsTcp = address != null && address.StartsWith("net.tcp://");

            ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
            configMap.ExeConfigFilename = configurationPath;
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(
               configMap, ConfigurationUserLevel.None);

            ServiceModelSectionGroup group = ServiceModelSectionGroup.GetSectionGroup(config);

            ChannelEndpointElement endpointElement = null;
            ChannelEndpointElement foundByContractAndScheme = null;
            foreach (ChannelEndpointElement element in group.Client.Endpoints)
            {
                if (element.Contract == serverEndpoint.Contract.ConfigurationName)
                {
                    if (foundByContractAndScheme == null)
                        foundByContractAndScheme = element;

                    // bind with the first (address - binding) pair to implement scheme matching  
                    if (addressIsPipe && element.Binding == "netNamedPipeBinding")
                    {
                        endpointElement = element;
                        // Overwrites the address on the in-memory element loaded from the file, so
                        // the endpoint built below uses the caller's address; the configuration
                        // object is not saved here.
                        endpointElement.Address = new Uri(address);
                        break;
                    }
                    else if (addressIsTcp && element.Binding == "netTcpBinding")
                    {
                        endpointElement = element;
                        endpointElement.Address = new Uri(address);
                        break;
                    }
                }
            }

            if (endpointElement == null && foundByContractAndScheme != null)
                endpointElement = foundByContractAndScheme;

            if (endpointElement != null)
            {
                // Each setting is filled from the file only when the description from the base has
                // none.
                if (serverEndpoint.Binding == null)
                {
                    serverEndpoint.Binding = CreateBinding(endpointElement.Binding, group);
                }
                if (serverEndpoint.Address == null)
                {
                    // The identity comes from GetIdentity and may be null; headers are copied from
                    // the element.
                    serverEndpoint.Address = new EndpointAddress(endpointElement.Address, GetIdentity(endpointElement.Identity), endpointElement.Headers.Headers);
                }
                // Behaviors are added only when the endpoint has none yet and the element names a
                // non-empty behavior configuration.
                if (serverEndpoint.Behaviors.Count == 0 && endpointElement.BehaviorConfiguration != null)
                {
                    if (serverEndpoint.Behaviors.Count == 0 && !string.IsNullOrEmpty(endpointElement.BehaviorConfiguration))
                        AddBehaviors(endpointElement.BehaviorConfiguration, serverEndpoint, group);
                }
                serverEndpoint.Name = endpointElement.Contract;
            }

            return serverEndpoint;
        }

        private Binding CreateBinding(string bindingName, ServiceModelSectionGroup group)
        {
            // Looks up the binding section by its type name, such as netTcpBinding, and uses the
            // first configured entry in it regardless of that entry's name; returns null when the
            // section has no entries.
            BindingCollectionElement bindingCollectionElement = group.Bindings[bindingName];
            if (bindingCollectionElement.ConfiguredBindings.Count > 0)
            {
                IBindingConfigurationElement be = bindingCollectionElement.ConfiguredBindings[0];
                // GetBinding supplies a default instance of the matching type, and
                // ApplyConfiguration then copies the element's settings onto it.
                Binding binding = this.GetBinding(be);
                if (be != null)
                {
                    be.ApplyConfiguration(binding);
                }
                return binding;
            }
            return null;
        }

        /// <summary>
        /// Maps a configuration element type to a new binding of the matching WCF type, checked in
        /// the order shown; any other type returns null.
        /// </summary>
        private Binding GetBinding(IBindingConfigurationElement configurationElement)
        {
            if (configurationElement is CustomBindingElement)
            {
                return new CustomBinding();
            }
            if (configurationElement is BasicHttpBindingElement)
            {
                return new BasicHttpBinding();
            }
            if (configurationElement is NetMsmqBindingElement)
            {
                return new NetMsmqBinding();
            }
            if (configurationElement is NetNamedPipeBindingElement)
            {
                return new NetNamedPipeBinding();
            }
            if (configurationElement is NetPeerTcpBindingElement)
            {
                return new NetPeerTcpBinding();
            }
            if (configurationElement is NetTcpBindingElement)
            {
                return new NetTcpBinding();
            }
            if (configurationElement is WSDualHttpBindingElement)
            {
                return new WSDualHttpBinding();
            }
            if (configurationElement is WSHttpBindingElement)
            {
                return new WSHttpBinding();
            }
            if (configurationElement is WSFederationHttpBindingElement)
            {
                return new WSFederationHttpBinding();
            }
            return null;
        }

        private void AddBehaviors(string behaviorConfiguration, ServiceEndpoint serviceEndpoint, ServiceModelSectionGroup group)
        {
            // With no endpoint behaviors in the file there is nothing to look up by name, so it
            // returns before indexing the collection.
            if (group.Behaviors.EndpointBehaviors.Count == 0)
            {
                return;
            }

            EndpointBehaviorElement endpointBehaviorElement = group.Behaviors.EndpointBehaviors[behaviorConfiguration];

            for (int i = 0; i < endpointBehaviorElement.Count; i++)
            {
                BehaviorExtensionElement behaviorExtensionElement = endpointBehaviorElement[i];

                //I haven't found a better way to get the behavior from behaviorExtensionElement (using reflection)
                object extension = behaviorExtensionElement.GetType().InvokeMember("CreateBehavior",
                      BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance,
                      null, behaviorExtensionElement, null);

                if (extension != null)
                {
                    serviceEndpoint.Behaviors.Add((IEndpointBehavior)extension);
                }
            }
        }
    
        /// <summary>
        /// Builds the identity from the first property set explicitly in the file, checked in the
        /// order UPN, SPN, DNS, RSA, certificate; ValueOrigin tells a set value from a default.
        /// When none is set it returns null.
        /// </summary>
        private EndpointIdentity GetIdentity(IdentityElement element)
        {
            EndpointIdentity identity = null;
            PropertyInformationCollection properties = element.ElementInformation.Properties;
            if (properties["userPrincipalName"].ValueOrigin != PropertyValueOrigin.Default)
            {
                return EndpointIdentity.CreateUpnIdentity(element.UserPrincipalName.Value);
            }
            if (properties["servicePrincipalName"].ValueOrigin != PropertyValueOrigin.Default)
            {
                return EndpointIdentity.CreateSpnIdentity(element.ServicePrincipalName.Value);
            }
            if (properties["dns"].ValueOrigin != PropertyValueOrigin.Default)
            {
                return EndpointIdentity.CreateDnsIdentity(element.Dns.Value);
            }
            if (properties["rsa"].ValueOrigin != PropertyValueOrigin.Default)
            {
                return EndpointIdentity.CreateRsaIdentity(element.Rsa.Value);
            }
            if (properties["certificate"].ValueOrigin != PropertyValueOrigin.Default)
            {
                X509Certificate2Collection supportingCertificates = new X509Certificate2Collection();
                // The encoded value is base64. After import, the first certificate becomes the
                // primary identity and the rest are passed as supporting certificates, so a blob
                // with three certificates yields one primary and two supporting.
                supportingCertificates.Import(Convert.FromBase64String(element.Certificate.EncodedValue));
                if (supportingCertificates.Count == 0)
                {
                    // An import that yields no certificates throws instead of returning an
                    // identity without one.
                    throw new InvalidOperationException("UnableToLoadCertificateIdentity");
                }
                X509Certificate2 primaryCertificate = supportingCertificates[0];
                supportingCertificates.RemoveAt(0);
                return EndpointIdentity.CreateX509CertificateIdentity(primaryCertificate, supportingCertificates);
            }
            return identity;
        }

        /// <summary>
        /// Empty so the base does not apply configuration by name on top of what CreateDescription
        /// already read from the mapped file.
        /// </summary>
        protected override void ApplyConfiguration(string configurationName)
        {
        }
    }
}
