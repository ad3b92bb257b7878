/*
 * Backs the plugin settings window. The constructor saves the model's current Transparency and
 * MainFormScale and then sets both to the default settings' values; Cancel writes the saved values
 * back. Tab-scoped commands pass the selected tab index to the model. The connection flags are
 * derived from the model's ConnType and IsDemo, and the model's UpdateDefaultSettingsVM event is
 * passed on as NeedsToUpdateAll.
 */
using System;
using SelveRel.OneClickTrading.NET.ChartModel;
using SelveRel.OneClickTrading.NET.Core.Settings;

using SelveRel.OneClickTrading.NET.Common;

namespace SelveRel.OneClickTrading.NET.WpfBlackSkin.ViewModel
{
    class PluginSettingsFormViewModel : ViewModelBase
    {
        private ChartDataModel _dm;

        /// <summary>
        /// These values are captured before the constructor overwrites them with defaults; Cancel
        /// restores them.
        /// </summary>
        private readonly int _transparency;
        private readonly decimal _mainFormScale;

        /// <summary>
        /// Raised whenever the model signals UpdateDefaultSettingsVM; the subscribers are outside
        /// this class.
        /// </summary>
        internal event Action NeedsToUpdateAll;

        /// <summary>
        /// Starts at 0 and is passed to the tab-scoped commands. Its setter raises no
        /// PropertyChanged.
        /// </summary>
        private int _selectedTab;

        internal PluginSettingsFormViewModel(ChartDataModel dm)
        {
            _dm = dm;
            _selectedTab = 0;

            // The read must come before the overwrite on the next line; otherwise Cancel would
            // restore the default instead of the user's value.
            _transparency = _dm.Transparency;
            _dm.Transparency = _dm._defaultPluginSettingsDM.Transparency;

            _mainFormScale = _dm.MainFormScale;
            _dm.MainFormScale = _dm._defaultPluginSettingsDM.MainFormScale;

            _dm.UpdateDefaultSettingsVM += OnDefaultConfigurationUpdatetd;

            _defaultCmd = new RelayCommand(OnDefault);
            _updateConnectionCmd = new RelayCommand(OnUpdateConnection);
            _applyToAllCmd = new RelayCommand(OnApplyToAll);
            _okCmd = new RelayCommand(OnOK);
            _cancelCmd = new RelayCommand(OnCancel);
        }

        /// <summary>
        /// The null check skips the call when nothing has subscribed.
        /// </summary>
        private void OnDefaultConfigurationUpdatetd()
        {
            if (NeedsToUpdateAll != null)
                NeedsToUpdateAll();
        }

        public string BuildVersion
        {
            get { return _dm.BuildVersion; }
        }

        public string NameAndVersion
        {
            get { return _dm.NameAndVersion; }
        }

        public int SelectedTab
        {
            get { return _selectedTab; }
            set { _selectedTab = value; }
        }

        #region Access
        /// <summary>
        /// Each Connected flag fixes one ConnType and one IsDemo value, so at most one of the six
        /// is true. All six are false when ConnType is none of ECN, STP or CRYPTO.
        /// </summary>
        public bool IsEcnDemoConnected
        {
            get { return (_dm.ConnType == ConnectionType.ECN) && _dm.IsDemo; }
        }
        public bool IsEcnLiveConnected
        {
            get { return (_dm.ConnType == ConnectionType.ECN) && !_dm.IsDemo; }
        }
        public bool IsStpDemoConnected
        {
            get { return (_dm.ConnType == ConnectionType.STP) && _dm.IsDemo; }
        }
        public bool IsStpLiveConnected
        {
            get { return (_dm.ConnType == ConnectionType.STP) && !_dm.IsDemo; }
        }
        public bool IsCryptoDemoConnected
        {
            get { return (_dm.ConnType == ConnectionType.CRYPTO) && _dm.IsDemo; }
        }
        public bool IsCryptoLiveConnected
        {
            get { return (_dm.ConnType == ConnectionType.CRYPTO) && !_dm.IsDemo; }
        }
        /// <summary>
        /// The Exist flags only test whether each connection object is non-null, so they are
        /// independent of each other and of which connection is active.
        /// </summary>
        public bool IsEcnDemoExist
        {
            get { return _dm.ConnectionEcnDemo != null; }
        }
        public bool IsEcnLiveExist
        {
            get { return _dm.ConnectionEcnLive != null; }
        }
        public bool IsStpDemoExist
        {
            get { return _dm.ConnectionStpDemo != null; }
        }
        public bool IsStpLiveExist
        {
            get { return _dm.ConnectionStpLive != null; }
        }
        public bool IsCryptoDemoExist
        {
            get { return _dm.ConnectionCryptoDemo != null; }
        }
        public bool IsCryptoLiveExist
        {
            get { return _dm.ConnectionCryptoLive != null; }
        }

        #endregion

        #region Commands

        private RelayCommand _defaultCmd;
        private RelayCommand _updateConnectionCmd;
        private RelayCommand _applyToAllCmd;
        private RelayCommand _okCmd;
        private RelayCommand _cancelCmd;

        public RelayCommand DefaultCmd
        {
            get { return _defaultCmd; }
            set { _defaultCmd = value; }
        }

        /// <summary>
        /// The selected tab index tells the model which settings page to reset, update or apply.
        /// </summary>
        private void OnDefault()
        {
            _dm.OnResetSettings(_selectedTab);
        }

        public RelayCommand UpdateConnectionCmd
        {
            get { return _updateConnectionCmd; }
            set { _updateConnectionCmd = value; }
        }

        private void OnUpdateConnection()
        {
            _dm.OnUpdateConnection(_selectedTab);
        }

        public RelayCommand ApplyToAllCmd
        {
            get { return _applyToAllCmd; }
            set { _applyToAllCmd = value; }
        }

        private void OnApplyToAll()
        {
            _dm.OnApplySettingsToAll(_selectedTab);
        }

        public RelayCommand OkCmd
        {
            get { return _okCmd; }
            set { _okCmd = value; }
        }

        /// <summary>
        /// OK leaves the model's current values as they are, including the defaults set by the
        /// constructor.
        /// </summary>
        private void OnOK()
        {
            _dm.OnOkPluginSettingsWnd();
        }

        public RelayCommand CancelCmd
        {
            get { return _cancelCmd; }
            set { _cancelCmd = value; }
        }

        /// <summary>
        /// Only Transparency and MainFormScale are put back here; other model values edited through
        /// the window are left as they are.
        /// </summary>
        private void OnCancel()
        {
            // reset changes in Settings
            _dm.Transparency = _transparency;
            _dm.MainFormScale = _mainFormScale;
        }

        #endregion
    }
}
