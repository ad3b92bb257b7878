/*
 * Keeps the application's single shared Configuration in the static Instance and moves it between
 * memory and two XML files beside the assembly: the app file, which is the assembly path plus
 * ".xml" and holds the user's settings, and a defaults file, which holds connection settings
 * received from the service. The static constructor runs Load on first use. Load reads the app
 * file, or the defaults file if there is no app file, and fills gaps from built-in defaults. It
 * then compares config versions with the service and refreshes connections and rewrites both files
 * when the service version is newer. Connection lookups fall back to the service through
 * Octl2ServiceProxy and save what it returns. I/O and service errors are swallowed throughout, so
 * callers get null results or unchanged state instead of exceptions.
 */
using SelveRel.OneClickTrading.NET.Core.OCTL2Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;


namespace SelveRel.OneClickTrading.NET.Core.Settings
{
    /// <summary>
    /// Provides properties and methods for loading and saving configuration files.
    /// </summary>
    internal static class ConfigurationLoader
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets a configuration that has been loaded from a file.
        /// </summary>
        internal static Configuration Instance { get; set; }
        /// <summary>
        /// Gets directory path where the configuration file is located.
        /// </summary>
        internal static string CfgDirName
        {
            get
            {
                // Resolves the folder of the assembly that defines Configuration, which is the
                // folder where both XML files live.
                Assembly myAssembly = typeof(Configuration).Assembly;
                string fullPath = myAssembly.Location;
                FileInfo fi = new FileInfo(fullPath);
                return fi.Directory.FullName;
            }
        }
        /// <summary>
        /// Gets the path to a configuration file.
        /// </summary>
        private static string CfgFlePath
        {
            get
            {
                Assembly myAssembly = typeof(Configuration).Assembly;
                // Appends ".xml" to the full assembly file name, so "Plugin.dll" becomes
                // "Plugin.dll.xml". Load reads this file first and Save overwrites it.
                string filePath = myAssembly.Location + ".xml";
                return filePath;
            }
        }

        /// <summary>
        /// Gets the default configuration file path.
        /// </summary>
        internal static string DefaultConfigFilePath
        {
            get
            {
                Assembly myAssembly = typeof(Configuration).Assembly;
                // The defaults file sits in the same folder under the fixed name in
                // _defaultConnectionFileName, regardless of the assembly's own file name.
                string defaultSettFilePath = Path.Combine(Path.GetDirectoryName(myAssembly.Location), _defaultConnectionFileName);
                return defaultSettFilePath;
            }
        }

        #endregion

        #region Field

        private static string _defaultConnectionFileName = "DefaultSettings.SelveRel.OneClickTrading.NET.dll.xml";
        /// <summary>
        /// Serializes GetConnectionSettingsFromService so that only one connection request to the
        /// service runs at a time.
        /// </summary>
        private static readonly object _getConnectionLocker = new object();
        /// <summary>
        /// Caches the config version reported by the service. While it is empty,
        /// CheckServerConfigVersionAndUpdate asks the service again; once it holds a non-empty
        /// value, that value is reused for the rest of the process.
        /// </summary>
        private static string _serverConfigVersion = string.Empty;

        #endregion Field

        #region Constructors

        /// <summary>
        /// Initializes the static state and loads the configuration.
        /// </summary>
        static ConfigurationLoader()
        {
            // ActualConfigVersion has to be set before Load, because Load compares the app file's
            // version against it. The static field initializers, including
            // _defaultConnectionFileName, have already run at this point, so the path properties
            // work inside Load.
            ActualConfigVersion = new Version(2, 2);
            Load();
        }

        /// <summary>
        /// The lowest config version an app file may carry. App files that are older, or that have
        /// no version, lose their company list on load.
        /// </summary>
        internal static Version ActualConfigVersion;

        #endregion

        /// <summary>
        /// Deserializes a whole Configuration from any path, not only connection data, and is used
        /// for both the app file and the defaults file. It returns null when the file is missing or
        /// when opening or deserializing throws, because every exception is swallowed. The reader
        /// prohibits DTDs and has no XmlResolver, so no external resources are fetched while
        /// parsing.
        /// </summary>
        internal static Configuration LoadConnectionSettings(string filePath)
        {
            Configuration defCfg = null;
            try
            {
                if (File.Exists(filePath))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(Configuration));
                    using (FileStream fStr = new FileStream(filePath, FileMode.Open))
                    using (XmlReader reader = XmlReader.Create(fStr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        object obj = xs.Deserialize(reader);
                        defCfg = (Configuration)obj;
                    }
                }
            }
            catch (Exception)
            {
            }
            return defCfg;
        }

        /// <summary>
        /// Overwrites the defaults file with cfg; FileMode.Create truncates an existing file first.
        /// A null cfg writes nothing, and write errors are ignored.
        /// </summary>
        private static void SaveDefaultConnectionSettings(Configuration cfg)
        {
            if (cfg == null)
                return;

            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(Configuration));
                using (FileStream fStr = new FileStream(DefaultConfigFilePath, FileMode.Create))
                {
                    xs.Serialize(fStr, cfg);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Обновляет настройки соединения с брокерским сервером из сервиса в конфигурационном файле
        /// </summary>
        internal static void UpdateDefaultConnectionSettings(string companyName, ConnectionType connectionType, bool isDemo, ConnectionSettingsExt cnxSett)
        {
            // Works as a read-modify-write of the defaults file. It starts from the file's current
            // content, or from an empty Configuration if the file is missing or unreadable,
            // integrates the one connection, and writes the file back. Instance is not touched
            // here.
            Configuration cfg = LoadConnectionSettings(ConfigurationLoader.DefaultConfigFilePath);
            if (cfg == null)
            {
                cfg = new Configuration();
            }
            Configuration.IntegrateConnectionSettingsIntoConfig(cfg, companyName, connectionType, isDemo, cnxSett);
            SaveDefaultConnectionSettings(cfg);
        }

        /// <summary>
        /// Loads settings from a configuration file.
        /// </summary>
        internal static void Load()
        {
            try
            {
                bool isConfigFromApp = false;
                string fileForLoading = string.Empty;
                // The app file takes precedence, and the defaults file is read only when no app
                // file exists. If the app file exists but fails to parse, there is no fallback to
                // the defaults file; Instance keeps its previous value and the finally block fills
                // it in.
                if (File.Exists(CfgFlePath))
                {
                    fileForLoading = CfgFlePath;
                    isConfigFromApp = true;
                }
                else
                {
                    if (File.Exists(DefaultConfigFilePath))
                        fileForLoading = DefaultConfigFilePath;
                }

                if (!string.IsNullOrEmpty(fileForLoading))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(Configuration));
                    using (FileStream fStr = new FileStream(fileForLoading, FileMode.Open))
                    using (XmlReader reader = XmlReader.Create(fStr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        object obj = xs.Deserialize(reader);
                        Instance = (Configuration)obj;
                    }
                    // Version correction applies only to the app file; a configuration read from
                    // the defaults file is used as it is.
                    if (isConfigFromApp)
                    {
                        CorrectSettingsAccordingToActualVersion();
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // These calls run in finally so that, even after a read or parse error, Instance
                // is non-null and has default companies and plugin settings before the service
                // version check uses it.
                InitByDefaultIfNull();
                CheckServerConfigVersionAndUpdate();
            }
        }

        private static void CorrectSettingsAccordingToActualVersion()
        {
            if (Instance == null || Instance.Companies == null)
                return;

            // A missing ConfigVersion, or one below ActualConfigVersion, clears the company list
            // and stamps the current version. For example, "2.1" is below 2.2 and is cleared,
            // while "2.2" is kept. InitByDefaultIfNull, called from Load's finally, refills the
            // cleared list from the built-in defaults, so the net effect is a reset of companies
            // to defaults. A version string that Version cannot parse throws, and Load's catch
            // absorbs it.
            Version cfgVersion = null;
            if (Instance.ConfigVersion != null)
                cfgVersion = new Version(Instance.ConfigVersion);
            if (Instance.ConfigVersion == null || cfgVersion < ActualConfigVersion)
            {
                Instance.Companies.Clear();
                Instance.ConfigVersion = ActualConfigVersion.ToString();
            }
        }

        private static void InitByDefaultIfNull()
        {
            if (Instance == null)
            {
                Instance = new Configuration();
            }
            // Default companies are merged by Name: each default whose Name is not yet present is
            // appended, and existing entries with the same Name keep their stored values. When
            // Companies was null, it is set to the default list itself, so the merge loop finds
            // every name and adds nothing.
            List<CompanySettings> defList = Configuration.GetDefaultCompanySettingsList();
            if (Instance.Companies == null)
                Instance.Companies = defList ?? new List<CompanySettings>();

            if (defList != null)
            {
                bool companyEquals = false;
                // Добавляем настройки расчёта маржи из дефолтной конфигурации, если такие настройки отсутствуют в конфиге.
                foreach (CompanySettings cs in defList)
                {
                    companyEquals = false;
                    foreach (CompanySettings companySettings in Instance.Companies)
                    {
                        if (cs.Name == companySettings.Name)
                        {
                            companyEquals = true;
                            break;
                        }
                    }
                    if (companyEquals)
                    {
                        continue;
                    }
                    else
                    {
                        Instance.Companies.Add(cs);
                    }
                }
            }

            // Plugin settings missing from the file get InitDefault. The default entry and every
            // per-plugin entry then go through InitAfterLoad, which fills nullable flags and
            // repairs out-of-range values.
            if (Instance.DefaultPluginSettings == null)
            {
                Instance.DefaultPluginSettings = new PluginSettings();
                Instance.DefaultPluginSettings.InitDefault();
            }
            Instance.DefaultPluginSettings.InitAfterLoad();
            if (Instance.LstPluginSettings != null)
            {
                foreach (PluginSettings pluginSettings in Instance.LstPluginSettings)
                {
                    pluginSettings.InitAfterLoad();
                }
            }
        }

        private static void CheckServerConfigVersionAndUpdate()
        {
            try
            {
                // The service is asked only while no version is cached. If the call throws, the
                // local ConfigVersion is used instead, so the app config's own version cannot
                // trigger an update.
                if (string.IsNullOrEmpty(_serverConfigVersion))
                {
                    try
                    {
                        _serverConfigVersion = Octl2ServiceProxy.GetConfigVersion();
                    }
                    catch (Exception)
                    {
                        _serverConfigVersion = Instance.ConfigVersion;
                    }
                }
                var defConfig = LoadConnectionSettings(DefaultConfigFilePath);
                // An absent version counts as 0.0. An update runs when either the app config or
                // the defaults file is older than the service. For example, with app "2.2",
                // defaults "2.2" and service "2.3", both are updated.
                Version myConfigVersion = Instance.ConfigVersion != null ? new Version(Instance.ConfigVersion) : new Version(0, 0);
                Version serverConfigVersion = _serverConfigVersion != null ? new Version(_serverConfigVersion) : new Version(0,0);
                Version defConfigVersion = defConfig.ConfigVersion != null ? new Version(defConfig.ConfigVersion) : new Version(0,0);
                if (myConfigVersion < serverConfigVersion || defConfigVersion < serverConfigVersion)
                {
                    ConnectionSettingsExt newConnection = null;

                    Dictionary<Tuple<string, ConnectionType, bool>, ConnectionSettingsExt> allAppConnections = Instance.GetAllConnections();
                    Dictionary<Tuple<string, ConnectionType, bool>, ConnectionSettingsExt> allDefConnections = defConfig.GetAllConnections();

                    // Every connection listed in the defaults file is overwritten with what the
                    // service currently returns for the same company, type and demo flag.
                    foreach (var defCnx in allDefConnections)
                    {
                        newConnection = GetConnectionSettingsFromService(defCnx.Key.Item1, defCnx.Key.Item2, defCnx.Key.Item3);
                        defConfig.SetConnectionSett(defCnx.Key.Item1, defCnx.Key.Item2, defCnx.Key.Item3, newConnection);
                    }

                    // For each app connection, the IsModifiedByUser flag decides the path: an
                    // untouched connection is replaced outright, while one the user changed
                    // receives the service values through MergeConnectionSett instead.
                    foreach (var cnx in allAppConnections)
                    {
                        // Если пользователь не изменял параметры соединения, то заменяем настройки на настройки пришедшие с сервера.
                        newConnection = Instance.GetConnectionSettings(cnx.Key.Item1, cnx.Key.Item2, cnx.Key.Item3);
                        if (!(newConnection.IsModifiedByUser ?? false))
                        {
                            newConnection = GetConnectionSettingsFromService(cnx.Key.Item1, cnx.Key.Item2, cnx.Key.Item3);
                            Instance.SetConnectionSett(cnx.Key.Item1, cnx.Key.Item2, cnx.Key.Item3, newConnection);
                        }
                        else
                        {
                            // Пытаемся объединить.
                            newConnection = GetConnectionSettingsFromService(cnx.Key.Item1, cnx.Key.Item2, cnx.Key.Item3);
                            Instance.MergeConnectionSett(cnx.Key.Item1, cnx.Key.Item2, cnx.Key.Item3, newConnection);
                        }
                    }
                    // Both configs are stamped with the service version so that the next check
                    // finds nothing newer. The defaults file is written before Save because Save's
                    // CorrectModifiedByUserFlag reads it back to decide which connections still
                    // match the service.
                    Instance.ConfigVersion = defConfig.ConfigVersion = _serverConfigVersion;
                    SaveDefaultConnectionSettings(defConfig);
                    ConfigurationLoader.Save();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Saves current settings to a configuration file.
        /// </summary>
        internal static void Save()
        {
            if (ConfigurationLoader.Instance == null)
                return;

            // This call must come before the app file is overwritten, because
            // CorrectModifiedByUserFlag compares Instance with the app file as last saved on disk.
            CorrectModifiedByUserFlag();

            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(Configuration));
                using (FileStream fStr = new FileStream(ConfigurationLoader.CfgFlePath, FileMode.Create))
                {
                    xs.Serialize(fStr, ConfigurationLoader.Instance);
                }
            }
            catch (Exception)
            {
            }
        }
                
        /// <summary>
        /// Recomputes IsModifiedByUser for each connection in Instance. A connection equal to its
        /// counterpart in the defaults file is marked unmodified. Otherwise, if the saved app file
        /// has the same key with different values, the connection is marked modified. Connections
        /// that equal the saved app file, or are absent from it, keep their current flag. Nothing
        /// changes when there is no saved app file yet, and errors are swallowed.
        /// </summary>
        private static void CorrectModifiedByUserFlag() 
        {
            try
            {
                Configuration appConfig = ConfigurationLoader.LoadConnectionSettings(ConfigurationLoader.CfgFlePath);
                Configuration defaultConfig = ConfigurationLoader.LoadConnectionSettings(ConfigurationLoader.DefaultConfigFilePath);
                if (Instance == null || appConfig == null)
                    return;

                Dictionary<Tuple<string, ConnectionType, bool>, ConnectionSettingsExt> currentConnections = Instance.GetAllConnections();
                Dictionary<Tuple<string, ConnectionType, bool>, ConnectionSettingsExt> appConnections = appConfig.GetAllConnections();
                Dictionary<Tuple<string, ConnectionType, bool>, ConnectionSettingsExt> allDefConnections = defaultConfig.GetAllConnections();

                ConnectionSettingsExt connection = null;
                bool equalsToService = false;

                foreach (var cnx in currentConnections)
                {
                    // равно конфигу на сервере
                    if (allDefConnections.ContainsKey(cnx.Key) && Configuration.IsConnectionsEquals(cnx.Value, allDefConnections[cnx.Key]))
                    {
                        connection = Instance.GetConnectionSettings(cnx.Key.Item1, cnx.Key.Item2, cnx.Key.Item3);
                        connection.IsModifiedByUser = false;
                        continue;
                    }

                    if (appConnections.ContainsKey(cnx.Key))
                    {
                        equalsToService = Configuration.IsConnectionsEquals(cnx.Value, appConnections[cnx.Key]);
                        if (!equalsToService)
                        {
                            connection = Instance.GetConnectionSettings(cnx.Key.Item1, cnx.Key.Item2, cnx.Key.Item3);
                            connection.IsModifiedByUser = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #region Read Connection Settings

        /// <summary>
        /// Returns the FIX connection stored in Instance for the company, type and demo flag. If
        /// none is stored, it fetches one from the service, writes it into both the defaults file
        /// and Instance, and saves the app file, so later calls are answered locally. It returns
        /// null when the service has nothing.
        /// </summary>
        public static ClientFixConnectionStringBuilder GetConnectionFromSettingsOrFromService(string companyName, ConnectionType connectionType, bool isDemo)
        {
            ConnectionSettingsExt connDetails = Instance.GetConnectionSettings(companyName, connectionType, isDemo);
            if (connDetails == null || connDetails.Connection == null)
            {
                connDetails = GetConnectionSettingsFromService(companyName, connectionType, isDemo);
                if (connDetails == null)
                {
                    return null;
                }

                UpdateDefaultConnectionSettings(companyName, connectionType, isDemo, connDetails);
                Configuration.IntegrateConnectionSettingsIntoConfig(Instance, companyName, connectionType, isDemo, connDetails);
                Save();
            }
            return connDetails.Connection;
        }

        /// <summary>
        /// Fetches one connection from the service while holding _getConnectionLocker. It returns
        /// null when the service gives no FIX builder or when any exception occurs. A returned
        /// result is marked as not modified by the user.
        /// </summary>
        public static ConnectionSettingsExt GetConnectionSettingsFromService(string companyName, ConnectionType connectionType, bool isDemo)
        {
            lock (_getConnectionLocker)
            {
                try
                {
                    ClientFixConnectionStringBuilder fixBuilder = null;
                    string symbolPostfix = null;
                    int maxMarketDepth;
                    int marketDepth;

                    // The connection type is sent as its enum name through ToString.
                    Octl2ServiceProxy.GetConnection(companyName, connectionType.ToString(), isDemo,
                        out fixBuilder, out symbolPostfix, out maxMarketDepth, out marketDepth);
                    if (fixBuilder == null)
                    {
                        return null;
                    }
                    ConnectionSettingsExt connDetails = new ConnectionSettingsExt()
                    {
                        Connection = fixBuilder,
                        SymbolPostfix = symbolPostfix,
                        MaxMarketDepth = maxMarketDepth,
                        MarketDepth = marketDepth,
                        IsModifiedByUser = false,
                    };

                    return connDetails;
                }
                catch
                {
                    // ignored
                }
            }
            return null;
        }

        /// <summary>
        /// Получает сохраненное значение ProductCompany из файла. Либо возвращает <see cref="ProductCompanies.Default"/>.
        /// </summary>
        public static string GetProductCompany()
        {
            // Reads the defaults file on every call rather than Instance. The stored
            // ProductCompany is returned only when it is non-empty and listed in
            // ProductCompanies.Names; otherwise ProductCompanies.Default is returned.
            Configuration cfg = LoadConnectionSettings(DefaultConfigFilePath);
            if (cfg != null && !string.IsNullOrEmpty(cfg.ProductCompany) && ProductCompanies.Names.Contains(cfg.ProductCompany))
                return cfg.ProductCompany;

            return ProductCompanies.Default;
        }

        #endregion Read Connection Settings

        #region Plugin Settings

        /// <summary>
        /// Looks only at the default plugin settings, not at per-plugin entries, and returns false
        /// when Instance, those settings or the flag is missing.
        /// </summary>
        public static bool IsWriteFIXLogs
        {
            get
            {
                if (Instance != null && Instance.DefaultPluginSettings != null && Instance.DefaultPluginSettings.IsWriteFIXLogs.HasValue)
                    return (bool)Instance.DefaultPluginSettings.IsWriteFIXLogs;

                return false;
            }
        }
        #endregion
    }
}
