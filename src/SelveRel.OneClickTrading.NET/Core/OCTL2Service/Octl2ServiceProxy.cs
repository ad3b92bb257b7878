using System;
using System.IO;
using System.ServiceModel;
using OCTL2.BusinessObjects;
using OCTL2.Contract;
using SelveRel.OneClickTrading.NET.Core.Settings;

namespace SelveRel.OneClickTrading.NET.Core.OCTL2Service
{
    /// <summary>
    /// Client of the settings service. Each call opens a channel to the address in the file
    /// OCTL2Service.address beside the plug-in's DLL, since the terminal that loads the DLL has
    /// no configuration file of its own for it. Failures are thrown to the caller.
    /// </summary>
    internal static class Octl2ServiceProxy
    {
        private const string AddressFileName = "OCTL2Service.address";

        internal static string GetConfigVersion()
        {
            string version = null;
            Call(service => version = service.GetConfigVersion());
            return version;
        }

        /// <summary>
        /// The connection is null when the service has none for the company and type.
        /// </summary>
        internal static void GetConnection(string companyName, string ecnOrStp, bool isDemo, out ClientFixConnectionStringBuilder connection,
            out string symbolPostfix, out int maxMarketDepth, out int marketDepth)
        {
            FixConnectionStringBuilderContainer container = null;
            string postfix = null;
            int maxDepth = 0;
            int depth = 0;
            Call(service => service.GetConnection(companyName, ecnOrStp, isDemo, out container, out postfix, out maxDepth, out depth));

            connection = container.ToClientFixConnectionSB();
            symbolPostfix = postfix;
            maxMarketDepth = maxDepth;
            marketDepth = depth;
        }

        internal static void GetVersionSettings(string companyName, out string address, out string versionFileURI)
        {
            string download = null;
            string versionFile = null;
            Call(service => service.GetVersionSettings(companyName, out download, out versionFile));

            address = download;
            versionFileURI = versionFile;
        }

        internal static long GetAccountType(int metaCompany, int accountNumber, string accountServer, bool isDemo)
        {
            long accountType = 0;
            Call(service => accountType = service.GetAccountType(metaCompany, accountNumber, accountServer, isDemo));
            return accountType;
        }

        private static void Call(Action<IOCTL2Service> call)
        {
            string addressFile = Path.Combine(Path.GetDirectoryName(typeof(Octl2ServiceProxy).Assembly.Location), AddressFileName);
            var address = new EndpointAddress(File.ReadAllText(addressFile).Trim());

            var factory = new ChannelFactory<IOCTL2Service>(new BasicHttpBinding(), address);
            IOCTL2Service service = factory.CreateChannel();
            try
            {
                call(service);
                ((IClientChannel)service).Close();
                factory.Close();
            }
            catch
            {
                ((IClientChannel)service).Abort();
                factory.Abort();
                throw;
            }
        }
    }
}
