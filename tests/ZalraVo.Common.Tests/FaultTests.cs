/*
 * Tests for the WCF fault helpers, a duplex channel factory that reads its endpoint from a given
 * config file, and the user name validator. Each config case writes the XML to a temp file and
 * builds the factory for one address. It checks binding, send timeout, address and identity, and
 * deletes the file afterwards.
 */
using System;
using System.IO;
using System.ServiceModel;
using ZalraVo.Common.WCF;
using Xunit;

namespace ZalraVo.Common.Tests
{
    public class FaultTests
    {
        public class QuoteFault : Fault { }

        [Fact]
        public void ServerFaultExceptionReadsItsMessageFromTheFault()
        {
            // Message is read live from Details, so changing the fault changes the exception's
            // Message. The non-generic base exposes the same details object.
            var ex = new ServerFaultException<QuoteFault>("no quotes");
            Assert.Equal("no quotes", ex.Details.Message);
            Assert.Equal("ServerFaultException<QuoteFault>(no quotes)", ex.ToString());

            ex.Details.Message = "changed";
            Assert.Equal("changed", ex.Message);
            Assert.Same(ex.Details, ((ServerFaultException)ex).DetailsObject);
            Assert.Null(Fault.CreateException<QuoteFault>().Message);
        }

        [Fact]
        public void ServiceFaultExceptionCarriesTheFaultAsWcfDetail()
        {
            var fault = new QuoteFault { Message = "detail" };
            // Create hands over the same fault instance as the WCF detail; the constructor's
            // second argument becomes the Reason.
            FaultException<QuoteFault> ex = ServiceFaultException.Create(fault);

            Assert.Same(fault, ex.Detail);
            Assert.Equal("reason", new ServiceFaultException<QuoteFault>(fault, "reason").Reason.ToString());
        }
    }

    public class WcfConfigurationTests
    {
        [ServiceContract(ConfigurationName = "QuoteFeed", CallbackContract = typeof(IQuoteCallback))]
        public interface IQuoteFeed
        {
            [OperationContract(IsOneWay = true)]
            void Subscribe(string symbol);
        }

        public interface IQuoteCallback
        {
            [OperationContract(IsOneWay = true)]
            void OnQuote(string symbol, double price);
        }

        /// <summary>
        /// Both client endpoints name the contract by its configuration name QuoteFeed; they differ
        /// in binding, send timeout and identity.
        /// </summary>
        const string Config = @"<?xml version='1.0'?>
<configuration>
  <system.serviceModel>
    <bindings>
      <netTcpBinding><binding name='tcp' sendTimeout='00:00:04'/></netTcpBinding>
      <basicHttpBinding><binding name='http' sendTimeout='00:00:02'/></basicHttpBinding>
    </bindings>
    <client>
      <endpoint name='http' address='http://localhost/feed' binding='basicHttpBinding' bindingConfiguration='http' contract='QuoteFeed'><identity><dns value='feed.local'/></identity></endpoint>
      <endpoint name='tcp' address='net.tcp://localhost/feed' binding='netTcpBinding' bindingConfiguration='tcp' contract='QuoteFeed'/>
    </client>
  </system.serviceModel>
</configuration>";

        /// <summary>
        /// For a net.tcp address the tcp endpoint is used with a four-second send timeout and the
        /// given address kept. For http the two-second binding, the configured address without the
        /// port, and the dns identity apply.
        /// </summary>
        [Theory]
        [InlineData("net.tcp://localhost:7001/feed", typeof(NetTcpBinding), 4, "net.tcp://localhost:7001/feed", null)]
        [InlineData("http://localhost:7002/feed", typeof(BasicHttpBinding), 2, "http://localhost/feed", "feed.local")]
        public void TheEndpointComesFromTheGivenConfigFile(string address, Type binding, int sendSeconds, string expectedAddress, string dns)
        {
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, Config);
                var endpoint = new ConfigurableDuplexChannelFactory<IQuoteFeed>(address, file).Endpoint;

                Assert.IsType(binding, endpoint.Binding);
                Assert.Equal(TimeSpan.FromSeconds(sendSeconds), endpoint.Binding.SendTimeout);
                Assert.Equal(expectedAddress, endpoint.Address.Uri.ToString());
                Assert.Equal(dns, endpoint.Address.Identity?.IdentityClaim.Resource);
            }
            finally { File.Delete(file); }
        }
    }

    public class CustomUserNameValidatorTests
    {
        [Fact]
        public void AcceptsOnlyTheConfiguredCredentials()
        {
            // Only the configured name and password pass. A null name throws ArgumentNullException
            // and a wrong password ArgumentException.
            var validator = new CustomUserNameValidator();
            validator.Validate(CustomUserNameValidator.CustomUserName, CustomUserNameValidator.CustomPassword);

            Assert.Throws<ArgumentNullException>(() => validator.Validate(null, "x"));
            Assert.Throws<ArgumentException>(() => validator.Validate(CustomUserNameValidator.CustomUserName, "x"));
        }
    }
}
