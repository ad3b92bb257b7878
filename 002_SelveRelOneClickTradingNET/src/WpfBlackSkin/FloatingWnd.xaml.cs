using System;
using System.Windows;
using System.Windows.Interop;
using SelveRel.OneClickTrading.NET.ChartModel;

namespace SelveRel.OneClickTrading.NET.WpfBlackSkin
{
    /// <summary>
    /// The window that holds the panel while it is undocked from the chart.
    /// </summary>
    public partial class FloatingWnd : Window
    {
        public FloatingWnd()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes the panel, owned by the terminal's window.
        /// </summary>
        internal void Init(BaseCtrl ctrl, IntPtr hostHandle, ChartDataModel dm)
        {
            new WindowInteropHelper(this).Owner = hostHandle;
            Content = ctrl;
        }

        /// <summary>
        /// Gives the panel back, so it can be docked again.
        /// </summary>
        internal void RemoveControl(BaseCtrl ctrl)
        {
            if (Content == ctrl)
                Content = null;
        }
    }
}
