/*
 * Checks how ConfigurationLoader fills, upgrades and saves the user file and the default file for
 * company SFT. Write serializes a Configuration straight into either file and Reload loads it
 * again, so each test sees the loader's answer to files it chose. The connections the loader
 * fetches come from the shared "stand" fixture's settings service, which the expected ports 5001,
 * 5003 and 5004 belong to. Dispose puts both files back into the state the fixture's constructor
 * leaves, so tests in the collection do not depend on each other's order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SelveRel.OneClickTrading.NET.Core.Settings;
using Xunit;

namespace SelveRel.OneClickTrading.NET.Tests
{
    /// <summary>
    /// The configuration files beside the plug-in: load, version upgrade, save, and connections
    /// looked up from the settings service.
    /// </summary>
    [Collection("stand")]
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// A loopback connection whose MarketDepth is always 5, while maxDepth defaults to 10 and
        /// protocol to "1.0", so a test can tell a stored value from one the loader put in its
        /// place.
        /// </summary>
        private static ConnectionSettingsExt Connection(int port, int maxDepth = 10, bool modified = false, string protocol = "1.0")
        {
            return new ConnectionSettingsExt
            {
                Connection = new ClientFixConnectionStringBuilder
                {
                    TradingPlatformAddress = "127.0.0.1", TradingPlatformPort = port, Username = "100", Password = "demo", ProtocolVersion = protocol
                },
                SymbolPostfix = string.Empty, MaxMarketDepth = maxDepth, MarketDepth = 5, IsModifiedByUser = modified
            };
        }

        /// <summary>
        /// Only the volume differs from InitDefault's plugin settings. When stpDemo is left null
        /// the STP demo entry is null too, and File.Create overwrites any file already there.
        /// </summary>
        private static void Write(string file, string version, ConnectionSettingsExt ecnDemo, ConnectionSettingsExt stpDemo = null, double volume = 0.1)
        {
            var settings = new PluginSettings();
            settings.InitDefault();
            settings.Volume = volume;
            var configuration = new Configuration
            {
                ConfigVersion = version,
                DefaultPluginSettings = settings,
                Companies = new List<CompanySettings>
                {
                    new CompanySettings { Name = "SFT", Ecn = new TradingType { Demo = ecnDemo }, Stp = new TradingType { Demo = stpDemo } }
                }
            };
            using (var stream = File.Create(file))
                new XmlSerializer(typeof(Configuration)).Serialize(stream, configuration);
        }

        /// <summary>
        /// Does what Stand.ResetConfiguration does, but keeps the files the test has just written.
        /// </summary>
        private static void Reload()
        {
            ConfigurationLoader.Instance = null;
            ConfigurationLoader.Load();
        }

        /// <summary>
        /// xUnit disposes each test's instance, so after every test both files are deleted and
        /// reloaded, and the ECN demo connection is fetched again just as the Stand constructor
        /// does.
        /// </summary>
        public void Dispose()
        {
            Stand.ResetConfiguration();
            ConfigurationLoader.GetConnectionFromSettingsOrFromService("SFT", ConnectionType.ECN, true);
        }

        [Fact]
        public void Connection_MissingFromTheFiles_ComesFromTheServiceIntoBothFiles()
        {
            Stand.ResetConfiguration();

            // With both files gone, the STP entry with a false third argument has to come from the
            // service, and the check after it shows that the entry is then written to both files
            // with the service's MaxMarketDepth of 5.
            Assert.Equal(5004, ConfigurationLoader.GetConnectionFromSettingsOrFromService("SFT", ConnectionType.STP, false).TradingPlatformPort);
            foreach (string file in new[] { Stand.UserFile, Stand.DefaultFile })
            {
                var stored = ConfigurationLoader.LoadConnectionSettings(file).GetConnectionSettings("SFT", ConnectionType.STP, false);
                Assert.Equal(5004, stored.Connection.TradingPlatformPort);
                Assert.Equal(5, stored.MaxMarketDepth);
            }
            // None for a company the service does not know.
            Assert.Null(ConfigurationLoader.GetConnectionFromSettingsOrFromService("BTC", ConnectionType.ECN, true));
        }

        [Fact]
        public void Load_UserFileBeforeVersion22_TakesItsConnectionsFromTheDefaults()
        {
            // The defaults are already at 2.2 and the user file is one version older with its own
            // port 9999 and volume 0.7.
            Write(Stand.DefaultFile, "2.2", Connection(5001));
            Write(Stand.UserFile, "2.1", Connection(9999), volume: 0.7);

            Reload();

            var configuration = ConfigurationLoader.Instance;
            // After loading, the connection comes from the defaults (9999 becomes 5001) and the
            // version is raised to 2.2, yet the volume of 0.7 is kept, so only the connections are
            // taken over.
            Assert.Equal(5001, configuration.GetConnectionSettings("SFT", ConnectionType.ECN, true).Connection.TradingPlatformPort);
            Assert.Equal("2.2", configuration.ConfigVersion);
            Assert.Equal(0.7, configuration.DefaultPluginSettings.Volume);
        }

        [Fact]
        public void Load_NewerServiceVersion_ReplacesUnchangedConnectionsAndMergesChangedOnes()
        {
            // The defaults at 2.0 are older than the service. In the user file the ECN demo is
            // unmarked, but the STP demo (port 4444, max depth 1, protocol "0.9") is marked as
            // changed by the user.
            Write(Stand.DefaultFile, "2.0", Connection(1111), Connection(2222));
            Write(Stand.UserFile, "2.2", Connection(3333), Connection(4444, 1, true, "0.9"));

            Reload();

            var stp = ConfigurationLoader.Instance.GetConnectionSettings("SFT", ConnectionType.STP, true);
            // The unmarked ECN port 3333 is replaced by the service's 5001. The marked STP entry
            // keeps its port 4444 but takes the service's protocol "1.0" and max depth 5.
            Assert.Equal(5001, ConfigurationLoader.Instance.GetConnectionSettings("SFT", ConnectionType.ECN, true).Connection.TradingPlatformPort);
            Assert.Equal(4444, stp.Connection.TradingPlatformPort);
            Assert.Equal("1.0", stp.Connection.ProtocolVersion);
            Assert.Equal(5, stp.MaxMarketDepth);
            var defaults = ConfigurationLoader.LoadConnectionSettings(Stand.DefaultFile);
            // The defaults file is rewritten with the service's STP demo port 5003 and both files
            // end at version 2.2.
            Assert.Equal(5003, defaults.GetConnectionSettings("SFT", ConnectionType.STP, true).Connection.TradingPlatformPort);
            Assert.Equal("2.2", defaults.ConfigVersion);
            Assert.Equal("2.2", ConfigurationLoader.LoadConnectionSettings(Stand.UserFile).ConfigVersion);
        }

        [Fact]
        public void Save_MarksAConnectionTheUserChanged_AndUnmarksItWhenItEqualsTheDefault()
        {
            Stand.ResetConfiguration();
            // Fetching the entry puts it into Instance, and the test then edits that stored object
            // in place.
            ConfigurationLoader.GetConnectionFromSettingsOrFromService("SFT", ConnectionType.STP, false);
            var connection = ConfigurationLoader.Instance.GetConnectionSettings("SFT", ConnectionType.STP, false).Connection;

            connection.Password = "mine";
            // A password that differs from the default makes Save write IsModifiedByUser as true.
            ConfigurationLoader.Save();
            Assert.True(ConfigurationLoader.LoadConnectionSettings(Stand.UserFile).GetConnectionSettings("SFT", ConnectionType.STP, false).IsModifiedByUser);

            // The test expects the service's value to be "live", so after this change the entry
            // equals the default again and Save clears the mark.
            connection.Password = "live";
            ConfigurationLoader.Save();
            Assert.False(ConfigurationLoader.LoadConnectionSettings(Stand.UserFile).GetConnectionSettings("SFT", ConnectionType.STP, false).IsModifiedByUser);
        }
    }
}
