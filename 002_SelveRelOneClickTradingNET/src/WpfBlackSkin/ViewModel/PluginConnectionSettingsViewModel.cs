using System;
using SelveRel.OneClickTrading.NET.Core.Settings;

namespace SelveRel.OneClickTrading.NET.WpfBlackSkin.ViewModel
{
    /// <summary>
    /// View model for one connection profile of the settings dialog. The profile's Connection is a
    /// field, which WPF cannot bind through, so its values are exposed here. Every read and write
    /// goes to the profile's current Connection, which Default and Update connection may replace.
    /// </summary>
    class PluginConnectionSettingsViewModel : ViewModelBase
    {
        private ConnectionSettingsExt _cnx;

        internal PluginConnectionSettingsViewModel(ConnectionSettingsExt cnx, PluginSettingsFormViewModel formVM)
        {
            _cnx = cnx;
            // Default and Update connection rewrite the profile; an empty name re-reads every
            // property.
            formVM.NeedsToUpdateAll += () => OnPropertyChanged(String.Empty);
        }

        public string Address
        {
            get { return _cnx.Connection.TradingPlatformAddress; }
            set { _cnx.Connection.TradingPlatformAddress = value; }
        }

        public int Port
        {
            get { return _cnx.Connection.TradingPlatformPort; }
            set { _cnx.Connection.TradingPlatformPort = value; }
        }

        public string Username
        {
            get { return _cnx.Connection.Username; }
            set { _cnx.Connection.Username = value; }
        }

        public string Password
        {
            get { return _cnx.Connection.Password; }
            set { _cnx.Connection.Password = value; }
        }

        public string SymbolPostfix
        {
            get { return _cnx.SymbolPostfix; }
            set { _cnx.SymbolPostfix = value; }
        }

        public int MarketDepth
        {
            get { return _cnx.MarketDepth; }
            set { _cnx.MarketDepth = value; }
        }

        public int MaxMarketDepth
        {
            get { return _cnx.MaxMarketDepth; }
        }

        public string FixVersion
        {
            get { return _cnx.Connection.FixVersion; }
            set { _cnx.Connection.FixVersion = value; }
        }

        public string TargetCompId
        {
            get { return _cnx.Connection.TargetCompId; }
            set { _cnx.Connection.TargetCompId = value; }
        }

        public bool SecureConnection
        {
            get { return _cnx.Connection.SecureConnection; }
            set { _cnx.Connection.SecureConnection = value; }
        }

        public bool DecodeLogFixMessages
        {
            get { return _cnx.Connection.DecodeLogFixMessages; }
            set { _cnx.Connection.DecodeLogFixMessages = value; }
        }

        public string ProtocolVersion
        {
            get { return _cnx.Connection.ProtocolVersion; }
            set { _cnx.Connection.ProtocolVersion = value; }
        }

        public string ExcludeMessagesFromLogs
        {
            get { return _cnx.Connection.ExcludeMessagesFromLogs; }
            set { _cnx.Connection.ExcludeMessagesFromLogs = value; }
        }
    }
}
