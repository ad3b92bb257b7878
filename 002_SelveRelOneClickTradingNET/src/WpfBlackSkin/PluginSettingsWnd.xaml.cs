using System;
using System.Windows;
using System.Windows.Interop;
using SelveRel.OneClickTrading.NET.ChartModel;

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

        internal void Init(IntPtr ownerHwnd, ChartDataModel dm)
        {
            new WindowInteropHelper(this).Owner = ownerHwnd;
        }
    }
}
