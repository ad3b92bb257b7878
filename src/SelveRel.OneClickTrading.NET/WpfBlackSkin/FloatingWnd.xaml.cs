using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using SelveRel.OneClickTrading.NET.ChartModel;

namespace SelveRel.OneClickTrading.NET.WpfBlackSkin
{
    /// <summary>
    /// The window that holds the panel while it is undocked from the chart.
    /// </summary>
    public partial class FloatingWnd : Window
    {
        private ChartDataModel _dm;

        public FloatingWnd()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes the panel, owned by the terminal's window, and follows the model's transparency
        /// (30..100 %) and always-on-top setting.
        /// </summary>
        internal void Init(BaseCtrl ctrl, IntPtr hostHandle, ChartDataModel dm)
        {
            new WindowInteropHelper(this).Owner = hostHandle;
            Content = ctrl;

            // Init runs on every undock, after RemoveControl has let go of the last model.
            _dm = dm;
            _dm.TransparencyChanged += DmOnTransparencyChanged;
            DmOnTransparencyChanged(_dm.Transparency);
            Topmost = _dm.IsAlwaysOnTop;
        }

        private void DmOnTransparencyChanged(int transparency)
        {
            Opacity = transparency / 100d;
        }

        /// <summary>
        /// The window has no frame, so it is dragged by any place that no control handles.
        /// </summary>
        private void FloatingWnd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Gives the panel back, so it can be docked again.
        /// </summary>
        internal void RemoveControl(BaseCtrl ctrl)
        {
            if (Content == ctrl)
                Content = null;

            if (_dm != null)
            {
                _dm.TransparencyChanged -= DmOnTransparencyChanged;
                _dm = null;
            }
        }
    }
}
