/*
 * Root of the connection configuration, serializable for XML: a list of companies, each holding
 * ECN, STP and crypto trading types with Demo and Live connection settings, plus plugin settings.
 * Instance lookups resolve a company by name, then the connection type, then the demo flag, and
 * fall back to null, 0 or an empty string when any level is missing. The mutators write into that
 * same tree, differing in whether they create missing companies and whether they store the
 * argument, its Clone() or a Merge into the existing entry. Static helpers load the default file
 * through ConfigurationLoader and copy or compare FIX connection builders.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelveRel.OneClickTrading.NET.Core.Settings
{
    [Serializable]
    public class Configuration
    {
        public string ConfigVersion;
        public string ProductCompany;
        public List<CompanySettings> Companies { get; set; }
        public PluginSettings DefaultPluginSettings { get; set; }
        public List<PluginSettings> LstPluginSettings { get; set; }

        #region Private methods

        /// <summary>
        /// Linear search by exact, case-sensitive name; the first match wins when names repeat,
        /// null when none matches. Companies must be set, since iterating a null list throws.
        /// </summary>
        private CompanySettings GetCompanySettingsByName(string name)
        {
            foreach (var cmp in Companies)
            {
                if (cmp.Name == name)
                {
                    return cmp;
                }
            }
            return null;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns 0 when no settings exist, which callers can't tell apart from a configured depth
        /// of 0.
        /// </summary>
        public int GetMarketDepth(string companyName, ConnectionType connectionType, bool isDemo)
        {
            var cnx = GetConnectionSettings(companyName, connectionType, isDemo);
            if(cnx != null)
                return cnx.MarketDepth;
            return 0;
        }

        /// <summary>
        /// Same lookup and same 0 fallback as GetMarketDepth.
        /// </summary>
        public int GetMaxMarketDepth(string companyName, ConnectionType connectionType, bool isDemo)
        {
            var cnx = GetConnectionSettings(companyName, connectionType, isDemo);
            if(cnx != null)
                return cnx.MaxMarketDepth;
            return 0;
        }

        /// <summary>
        /// Any missing level, or a ConnectionType outside ECN, STP and CRYPTO, gives null; the
        /// chosen Demo or Live entry may itself be null.
        /// </summary>
        public ConnectionSettingsExt GetConnectionSettings(string companyName, ConnectionType connectionType, bool isDemo)
        {
            CompanySettings cnt = GetCompanySettingsByName(companyName);
            if (cnt != null)
            {
                TradingType ttype = null;
                if (connectionType == ConnectionType.ECN)
                {
                    ttype = cnt.Ecn;
                }
                else if (connectionType == ConnectionType.STP)
                {
                    ttype = cnt.Stp;
                }
                else if (connectionType == ConnectionType.CRYPTO)
                {
                    ttype = cnt.Crypto;
                }

                if (ttype != null)
                {
                    var connSett = (isDemo) ? ttype.Demo : ttype.Live;
                    return connSett;
                }
            }
            return null; 
        }

        /// <summary>
        /// When two companies share a name their keys collide; the ContainsKey check keeps the
        /// earlier company's entry instead of letting Add throw.
        /// </summary>
        public Dictionary<System.Tuple<string, ConnectionType, bool>, ConnectionSettingsExt> GetAllConnections()
        {
            var cnxDict = new Dictionary<System.Tuple<string, ConnectionType, bool>, ConnectionSettingsExt>();
            
            foreach (var company in Companies)
            {
                var companyDict = company.GetAllConnections();
                foreach (var pair in companyDict)
                {
                    if (!cnxDict.ContainsKey(pair.Key))
                    {
                        cnxDict.Add(pair.Key, pair.Value);
                    }
                }
            }

            return cnxDict;
        }

        #region Static methods

        /// <summary>
        /// Stores cnxSett into cfg, creating what's missing: the Companies list, a company with
        /// that name appended at the end, and the TradingType slot. A null cfg is ignored; the
        /// argument is assigned as given, without Clone(), so a null cnxSett clears the slot. For a
        /// ConnectionType outside the three cases the company is still created but no slot is
        /// written.
        /// </summary>
        public static void IntegrateConnectionSettingsIntoConfig(Configuration cfg, string companyName, ConnectionType connectionType, bool isDemo, ConnectionSettingsExt cnxSett)
        {
            if (cfg == null)
                return;
            if (cfg.Companies == null)
                cfg.Companies = new List<CompanySettings>();
            CompanySettings cmpSett = null;
            // Only the first company with a matching name is updated.
            foreach (var item in cfg.Companies)
            {
                if (item.Name == companyName)
                {
                    cmpSett = item;
                    break;
                }
            }
            if (cmpSett == null)
            {
                cmpSett = new CompanySettings();
                cmpSett.Name = companyName;
                cfg.Companies.Add(cmpSett);
            }
            switch (connectionType)
            {
                case ConnectionType.ECN:
                    if (cmpSett.Ecn == null)
                        cmpSett.Ecn = new TradingType();
                    if (isDemo)
                    {
                        cmpSett.Ecn.Demo = cnxSett;
                    }
                    else
                    {
                        cmpSett.Ecn.Live = cnxSett;
                    }
                    break;
                case ConnectionType.STP:
                    if (cmpSett.Stp == null)
                        cmpSett.Stp = new TradingType();
                    if (isDemo)
                    {
                        cmpSett.Stp.Demo = cnxSett;
                    }
                    else
                    {
                        cmpSett.Stp.Live = cnxSett;
                    }
                    break;
                case ConnectionType.CRYPTO:
                    if (cmpSett.Crypto == null)
                        cmpSett.Crypto = new TradingType();
                    if (isDemo)
                    {
                        cmpSett.Crypto.Demo = cnxSett;
                    }
                    else
                    {
                        cmpSett.Crypto.Live = cnxSett;
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Empty string when no settings are found.
        /// </summary>
        public string GetSymbolPostfix(string companyName, ConnectionType connectionType, bool isDemo)
        {
            var cnx = GetConnectionSettings(companyName, connectionType, isDemo);
            if (cnx != null)
                return cnx.SymbolPostfix;
            return string.Empty;
        }

        /// <summary>
        /// Replaces the Demo or Live entry of the first company with a matching name by
        /// connectionSett.Clone(), creating the TradingType slot on demand. Unlike
        /// IntegrateConnectionSettingsIntoConfig it never adds a company: an unknown name changes
        /// nothing, and a null argument is ignored rather than clearing the slot.
        /// </summary>
        public void SetConnectionSett(string companyName, ConnectionType connectionType, bool isDemo, ConnectionSettingsExt connectionSett)
        {
            if (connectionSett == null)
                return;
            foreach (var company in Companies)
            {
                if (company.Name == companyName)
                {
                    if (connectionType == ConnectionType.ECN)
                    {
                        if (company.Ecn == null)
                            company.Ecn = new TradingType();

                        if (isDemo)
                        {
                            company.Ecn.Demo = (ConnectionSettingsExt)connectionSett.Clone();
                        }
                        else
                        {
                            company.Ecn.Live = (ConnectionSettingsExt)connectionSett.Clone();
                        }
                        // Each break leaves the foreach, so later companies with the same name
                        // stay untouched.
                        break;
                    }
                    if (connectionType == ConnectionType.STP)
                    {
                        if (company.Stp == null)
                            company.Stp = new TradingType();

                        if (isDemo)
                        {
                            company.Stp.Demo = (ConnectionSettingsExt)connectionSett.Clone();
                        }
                        else
                        {
                            company.Stp.Live = (ConnectionSettingsExt)connectionSett.Clone();
                        }
                        break;
                    }
                    if (connectionType == ConnectionType.CRYPTO)
                    {
                        if (company.Crypto == null)
                            company.Crypto = new TradingType();

                        if (isDemo)
                        {
                            company.Crypto.Demo = (ConnectionSettingsExt)connectionSett.Clone();
                        }
                        else
                        {
                            company.Crypto.Live = (ConnectionSettingsExt)connectionSett.Clone();
                        }
                        break;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Calls Merge on the existing Demo or Live entry of the first matching company instead of
        /// assigning a new object; a null argument or an unknown name changes nothing.
        /// </summary>
        public void MergeConnectionSett(string companyName, ConnectionType connectionType, bool isDemo, ConnectionSettingsExt connectionSett)
        {
            if (connectionSett == null)
                return;
            foreach (var company in Companies)
            {
                if (company.Name == companyName)
                {
                    if (connectionType == ConnectionType.ECN)
                    {
                        if (company.Ecn == null)
                            company.Ecn = new TradingType();

                        if (isDemo)
                        {
                            company.Ecn.Demo.Merge(connectionSett);
                        }
                        else
                        {
                            company.Ecn.Live.Merge(connectionSett);
                        }
                        break;
                    }
                    if (connectionType == ConnectionType.STP)
                    {
                        if (company.Stp == null)
                            company.Stp = new TradingType();

                        if (isDemo)
                        {
                            company.Stp.Demo.Merge(connectionSett);
                        }
                        else
                        {
                            company.Stp.Live.Merge(connectionSett);
                        }
                        break;
                    }
                    if (connectionType == ConnectionType.CRYPTO)
                    {
                        if (company.Crypto == null)
                            company.Crypto = new TradingType();

                        if (isDemo)
                        {
                            company.Crypto.Demo.Merge(connectionSett);
                        }
                        else
                        {
                            company.Crypto.Live.Merge(connectionSett);
                        }
                        break;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the default configuration file on every call and returns its company list, or null
        /// when loading returns null.
        /// </summary>
        public static List<CompanySettings> GetDefaultCompanySettingsList()
        {
            Configuration cfg = ConfigurationLoader.LoadConnectionSettings(ConfigurationLoader.DefaultConfigFilePath);
            if (cfg != null)
            {
                return cfg.Companies;
            }
            return null;
        }

        /// <summary>
        /// Walks the default file's companies in order; the first one whose slot for connectionType
        /// has a Demo or Live entry, per isDemo, with a non-null Connection is copied into conn and
        /// its postfix returned. When none matches, conn is left as passed and symbolPostfix stays
        /// null.
        /// </summary>
        public static void GetDefaultConnection(string companyName, ConnectionType connectionType, bool isDemo,
                                         ref ClientFixConnectionStringBuilder conn, out string symbolPostfix)
        {
            symbolPostfix = null;

            Configuration cfg = ConfigurationLoader.LoadConnectionSettings(ConfigurationLoader.DefaultConfigFilePath);
            if (cfg != null && cfg.Companies != null)
            {
                foreach (var company in cfg.Companies)
                {
                    if (company != null)
                    {
                        TradingType ttype = null;
                        if (connectionType == ConnectionType.ECN)
                        {
                            ttype = company.Ecn;
                        }
                        else if (connectionType == ConnectionType.STP)
                        {
                            ttype = company.Stp;
                        }
                        else if (connectionType == ConnectionType.CRYPTO)
                        {
                            ttype = company.Crypto;
                        }
                        if (ttype != null)
                        {
                            var connSettingsExt = isDemo ? ttype.Demo : ttype.Live;
                            if (connSettingsExt != null && connSettingsExt.Connection != null)
                            {
                                CopyFixConnection(connSettingsExt.Connection, ref conn);
                                symbolPostfix = connSettingsExt.SymbolPostfix;
                                break;
                            }
                        }
                    }
                }
            }  
        }

        #region Static methods

        /// <summary>
        /// Returns null for null input; otherwise a new builder filled by CopyFixConnection.
        /// </summary>
        public static ClientFixConnectionStringBuilder CloneFixConnection(ClientFixConnectionStringBuilder input)
        {
            if (input == null)
            {
                return null;
            }
            var output = new ClientFixConnectionStringBuilder();
            CopyFixConnection(input, ref output);
            return output;
        }

        /// <summary>
        /// When either side is null, output is replaced by a new builder with default values and
        /// nothing is copied; ref lets that replacement reach the caller.
        /// </summary>
        internal static void CopyFixConnection(ClientFixConnectionStringBuilder input, ref ClientFixConnectionStringBuilder output)
        {
            if (input == null || output == null)
            {
                output = new ClientFixConnectionStringBuilder();
            }
            else
            {
                // copy
                output.FixVersion = input.FixVersion;

                output.TradingPlatformAddress = input.TradingPlatformAddress;
                output.TradingPlatformPort = input.TradingPlatformPort;

                output.TargetCompId = input.TargetCompId;

                output.Username = input.Username;
                output.Password = input.Password;

                output.SecureConnection = input.SecureConnection;

                output.DecodeLogFixMessages = input.DecodeLogFixMessages;
                output.ProtocolVersion = input.ProtocolVersion;
                output.ExcludeMessagesFromLogs = input.ExcludeMessagesFromLogs;
            }
        }

        /// <summary>
        /// Two nulls count as equal and one null as different. Otherwise only address, port,
        /// username, password and the two postfixes decide; other properties are ignored. Strings
        /// are compared ordinally, so a null and an empty postfix differ.
        /// </summary>
        public static bool IsConnectionsEquals(ClientFixConnectionStringBuilder conn1, ClientFixConnectionStringBuilder conn2, string symbolPostfix1, string symbolPostfix2)
        {
            if (conn1 == null && conn2 == null)
                return true;
            if (conn1 == null && conn2 != null)
                return false;
            if (conn1 != null && conn2 == null)
                return false;

            if (conn1.TradingPlatformAddress == conn2.TradingPlatformAddress &&
                conn1.TradingPlatformPort == conn2.TradingPlatformPort &&
                conn1.Username == conn2.Username &&
                conn1.Password == conn2.Password &&
                symbolPostfix1 == symbolPostfix2)
                return true;
            return false;
        }
        /// <summary>
        /// Applies the same null rules to the settings objects, then hands their Connection
        /// builders and SymbolPostfix values to the overload above; two settings with null
        /// Connections are equal when their postfixes match.
        /// </summary>
        public static bool IsConnectionsEquals(ConnectionSettingsExt connectionSettings1, ConnectionSettingsExt connectionSettings2)
        {
            if (connectionSettings1 == null && connectionSettings2 == null)
                return true;
            if (connectionSettings1 == null && connectionSettings2 != null)
                return false;
            if (connectionSettings1 != null && connectionSettings2 == null)
                return false;

            return IsConnectionsEquals(connectionSettings1.Connection, connectionSettings2.Connection, connectionSettings1.SymbolPostfix, connectionSettings2.SymbolPostfix);
        }

        #endregion
        #endregion
    }
}
