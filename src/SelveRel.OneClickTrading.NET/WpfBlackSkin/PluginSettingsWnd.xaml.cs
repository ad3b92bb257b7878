using System;
using System.Windows;
using System.Windows.Interop;
using SelveRel.OneClickTrading.NET.ChartModel;
using SelveRel.OneClickTrading.NET.Common;
using SelveRel.OneClickTrading.NET.Core.Settings;
using SelveRel.OneClickTrading.NET.WpfBlackSkin.ViewModel;

namespace SelveRel.OneClickTrading.NET.WpfBlackSkin
{
    /// <summary>
    /// The plug-in's settings dialog.
    /// </summary>
    public partial class PluginSettingsWnd : Window
    {
        public PluginSettingsWnd()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the dialog's view models over the settings that dm has just read from file. OK and
        /// Cancel close the window after their own work.
        /// </summary>
        internal void Init(IntPtr ownerHwnd, ChartDataModel dm)
        {
            new WindowInteropHelper(this).Owner = ownerHwnd;

            var formVM = new PluginSettingsFormViewModel(dm);
            RelayCommand ok = formVM.OkCmd;
            RelayCommand cancel = formVM.CancelCmd;
            formVM.OkCmd = new RelayCommand(() => { ok.Execute(null); Close(); });
            formVM.CancelCmd = new RelayCommand(() => { cancel.Execute(null); Close(); });
            DataContext = formVM;

            grdPluginSettings.DataContext = new PluginSettingsViewModel(dm._defaultPluginSettingsDM, formVM, dm);
            ctrlEcnDemo.DataContext = ConnectionViewModel(dm.ConnectionEcnDemo, formVM);
            ctrlEcnLive.DataContext = ConnectionViewModel(dm.ConnectionEcnLive, formVM);
            ctrlStpDemo.DataContext = ConnectionViewModel(dm.ConnectionStpDemo, formVM);
            ctrlStpLive.DataContext = ConnectionViewModel(dm.ConnectionStpLive, formVM);
            ctrlCryptoDemo.DataContext = ConnectionViewModel(dm.ConnectionCryptoDemo, formVM);
            ctrlCryptoLive.DataContext = ConnectionViewModel(dm.ConnectionCryptoLive, formVM);
        }

        /// <summary>
        /// A missing profile gets no view model; its tab is disabled.
        /// </summary>
        private static PluginConnectionSettingsViewModel ConnectionViewModel(ConnectionSettingsExt cnx, PluginSettingsFormViewModel formVM)
        {
            return cnx == null ? null : new PluginConnectionSettingsViewModel(cnx, formVM);
        }
    }
}
