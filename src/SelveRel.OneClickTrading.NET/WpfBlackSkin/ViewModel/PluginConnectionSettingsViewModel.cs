using System;
using SelveRel.OneClickTrading.NET.Core.Settings;

namespace SelveRel.OneClickTrading.NET.WpfBlackSkin.ViewModel
{
    /// <summary>
    /// View model for one connection profile of the settings dialog. The profile's Connection is a
    /// field, which WPF cannot bind through, so it is exposed here as a property; Default and
    /// Update connection may replace it.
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

        /// <summary>
        /// The profile's current connection, bound through by path.
        /// </summary>
        public ClientFixConnectionStringBuilder Connection
        {
            get { return _cnx.Connection; }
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
    }
}
