// Stand-in for the settings service behind OCTL2.Contract.IOCTL2Service, which cannot be had: it
// answers every operation from an XML data file (OCTL2Service.xml beside it) and is hosted over
// WCF with BasicHttpBinding.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Xml.Linq;
using OCTL2.BusinessObjects;
using OCTL2.Contract;

namespace OCTL2.Service
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SettingsService : IOCTL2Service
    {
        private readonly XElement _data;
        private readonly string _dataDirectory;

        public SettingsService(string dataFile)
        {
            _data = XDocument.Load(dataFile).Root;
            _dataDirectory = Path.GetDirectoryName(Path.GetFullPath(dataFile));
        }

        /// <summary>
        /// Hosts the service at the address, e.g. http://127.0.0.1:8731/OCTL2Service.
        /// </summary>
        public static ServiceHost Open(string address, string dataFile)
        {
            var host = new ServiceHost(new SettingsService(dataFile), new Uri(address));
            host.AddServiceEndpoint(typeof(IOCTL2Service), new BasicHttpBinding(), string.Empty);
            host.Open();
            return host;
        }

        /// <summary>
        /// The company's connection of this kind (ECN, STP or CRYPTO), demo or live; all null or
        /// zero when the data has none.
        /// </summary>
        public void GetConnection(string companyName, string ecnOrStp, bool isDemo, out FixConnectionStringBuilderContainer connection,
            out string symbolPostfix, out int maxMarketDepth, out int marketDepth)
        {
            connection = null;
            symbolPostfix = null;
            maxMarketDepth = 0;
            marketDepth = 0;

            XElement settings = _data.Elements("Company")
                .Where(company => (string)company.Attribute("Name") == companyName)
                .Elements(ecnOrStp ?? string.Empty).Elements(isDemo ? "Demo" : "Live").FirstOrDefault();
            if (settings == null)
                return;

            symbolPostfix = (string)settings.Attribute("SymbolPostfix") ?? string.Empty;
            maxMarketDepth = (int?)settings.Attribute("MaxMarketDepth") ?? 0;
            marketDepth = (int?)settings.Attribute("MarketDepth") ?? 0;

            XElement fix = settings.Element("Connection");
            if (fix == null)
                return;
            // Each attribute of <Connection> sets the property of the same name.
            connection = new FixConnectionStringBuilderContainer();
            foreach (XAttribute attribute in fix.Attributes())
            {
                PropertyInfo property = typeof(FixConnectionStringBuilderContainer).GetProperty(attribute.Name.LocalName);
                property.SetValue(connection, Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// The download page and the URI of the text file holding the latest client version; a
        /// relative file name is taken beside the data file.
        /// </summary>
        public void GetVersionSettings(string companyName, out string address, out string versionFileURI)
        {
            address = null;
            versionFileURI = null;

            XElement version = _data.Elements("Version").FirstOrDefault(v => (string)v.Attribute("Company") == companyName);
            if (version == null)
                return;

            address = (string)version.Attribute("Address");
            versionFileURI = (string)version.Attribute("VersionFile");
            Uri uri;
            if (versionFileURI != null && !Uri.TryCreate(versionFileURI, UriKind.Absolute, out uri))
                versionFileURI = new Uri(Path.Combine(_dataDirectory, versionFileURI)).AbsoluteUri;
        }

        /// <summary>
        /// The kind of connection the account trades on, by company number, account server and demo
        /// flag (and account number where the data names one); 0 when nothing matches.
        /// </summary>
        public long GetAccountType(int metaCompany, int accountNumber, string accountServer, bool isDemo)
        {
            XElement account = _data.Elements("Account").FirstOrDefault(a =>
                (int)a.Attribute("Company") == metaCompany
                && (string)a.Attribute("Server") == accountServer
                && (bool)a.Attribute("Demo") == isDemo
                && ((int?)a.Attribute("Number") ?? accountNumber) == accountNumber);
            return account == null ? 0 : (long)account.Attribute("Type");
        }

        public string GetConfigVersion()
        {
            return (string)_data.Attribute("ConfigVersion");
        }
    }
}
