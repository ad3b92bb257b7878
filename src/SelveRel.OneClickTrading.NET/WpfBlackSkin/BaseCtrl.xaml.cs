/*
 * Code-behind for the WPF panel control: it works out the panel's size in pixels and reports it to
 * the host, resizes the market-depth list, and opens the settings window. The sizes of five
 * stacked grids are measured once and cached. CallOnSizeChanged adds up the heights of the visible
 * grids, takes the widest width, scales the result by MainFormScale and passes it to
 * BaseControl_SizeChanged. Loading, Init, visibility changes, scale changes and depth resizing all
 * lead into that method. OnClosingPlugin unhooks the handlers and closes the settings window.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;


using System.Windows.Threading;
using SelveRel.OneClickTrading.NET.ChartModel;
using SelveRel.OneClickTrading.NET.WpfBlackSkin.ViewModel;


namespace SelveRel.OneClickTrading.NET.WpfBlackSkin
{
    public partial class BaseCtrl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Height, in WPF units, of the market-depth grid without its list. UpdateGrdDepthOfMarketH
        /// adds the list height to it.
        /// </summary>
        private const Int32 grdDepthOfMarketBaseH = 64;
        /// <summary>
        /// Height of one level-2 row; the list height is kept between the bounds ResizeH derives
        /// from it.
        /// </summary>
        private const Int32 l2ItemH = 18;

        /// <summary>
        /// The list can be shrunk to show no fewer than this many rows, or all rows when the depth
        /// is smaller.
        /// </summary>
        private const Int32 _minMarketDepth = 5;

        private Int32 _marketDepth;

        internal IntPtr OwnerHwnd { get; set; }

        private ChartDataModel _dm;
        private PluginSettingsWnd _settWnd;
        
        // Для поиска позиции окна настроек используем координаты полученные в сообщении WM_MOVING (GetWindowRect)
        internal Func<System.Drawing.Point> GetSettingWndPos;

        /// <summary>
        /// Host callback that receives the panel size in device pixels. Nothing is reported while
        /// it is null.
        /// </summary>
        internal Action<Size> BaseControl_SizeChanged;

        public BaseCtrl()
        {
            this.InitializeComponent();

            // get storyboard      
            _sbShowCP = this.FindResource("SbClosePanelShowing") as Storyboard;
            _sbHideCP = this.FindResource("SbClosePanelHiding") as Storyboard;
            _isSbHideCP_Completed = true;
            if (_sbHideCP != null) _sbHideCP.Completed += new EventHandler(HideCLosePanel_Completed);
            _sbHideCP_Duration = System.TimeSpan.FromMilliseconds(600);
            _sbHideCP_BeginsAt = DateTime.Now;
            // The order matters: index 1 must be grdDepthOfMarket, because UpdateGrdDepthOfMarketH
            // overwrites that slot of the size cache.
            _arStackPnlItem = new Grid[] {grdSellBuy, grdDepthOfMarket, grdPendingOrders, grdPosition, grdLowerBorder};
        }


        #region  ArStackItemSize

        private Grid[] _arStackPnlItem;
        private Size[] _arStackItemSize;

        /// <summary>
        /// Measured on first use and then cached. Later, only the depth grid at index 1 is updated,
        /// by UpdateGrdDepthOfMarketH.
        /// </summary>
        private Size[] ArStackItemSize
        {
            get
            {
                if (_arStackItemSize == null)
                {
                    _arStackItemSize = new Size[_arStackPnlItem.Length];
                    for (Int32 i = 0; i < _arStackPnlItem.Length; i++)
                    {
                        _arStackItemSize[i] = GetElementPixelSize(_arStackPnlItem[i]);
                    }
                }
                return _arStackItemSize;
            }
        }

        #endregion ArStackItemSize


        /// <summary>
        /// Builds the view model from the data model and binds the message box's visibility to
        /// IsMsgBoxVisible. With a null model, no scale handler is hooked and no scale is applied.
        /// </summary>
        internal void Init(ChartDataModel dm)
        {
            var odm = dm;
            _dm = dm;
            if (_dm != null)
                _dm.MainFormScaleChanged += DmOnMainFormScaleChanged;
            var ovm = new WpfBlackSkin.ViewModel.OneClickTraderViewModel(odm); // ChartDataModel
            DataContext = ovm;
            //-- local messages
            Binding dataBinding = new Binding("IsMsgBoxVisible");
            dataBinding.Source = ovm;
            this.LocalMessageBox.SetBinding(UIElement.VisibilityProperty, dataBinding);

            CallOnSizeChanged();
        }

        private void DmOnMainFormScaleChanged()
        {
            CallOnSizeChanged();
        }

        private void BaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            CallOnSizeChanged();
        }

        private void grdPendingOrders_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CallOnSizeChanged();
        }

        private void grdDepthOfMarket_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CallOnSizeChanged();
        }

        private void grdMargin_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CallOnSizeChanged();
        }

        private void CallOnSizeChanged()
        {
            if (BaseControl_SizeChanged != null)
            {
                var newSize = new Size();
                // Example: two visible grids of 200x100 and 180x60 and one hidden grid 40 high
                // give 200x160. With a scale of 1.5, that becomes 300x240.
                for (var i = 0; i < ArStackItemSize.Length; i++)
                {
                    newSize.Width = Math.Max(newSize.Width, ArStackItemSize[i].Width);
                    if (_arStackPnlItem[i].Visibility == Visibility.Visible)
                        newSize.Height += ArStackItemSize[i].Height;
                }

                // Выравнивание по вертикали LocalMessageBox
                Int32 deltaHalf = ((Int32)newSize.Height - (Int32)LocalMessageBox.Height) / 2;
                LocalMessageBox.Margin = new Thickness(0d, deltaHalf, 0d, 0d);

                if (_dm != null)
                {
                    newSize.Width = newSize.Width*(double)_dm.MainFormScale;
                    newSize.Height = newSize.Height*(double)_dm.MainFormScale;
                }

                // Исполняем макрокоманду
                BaseControl_SizeChanged(newSize);
            }
        }

        /// <summary>
        /// Converts an element's desired size from WPF units to device pixels, using the DPI
        /// transform of its presentation source, or of a temporary HwndSource when the element is
        /// not shown yet. An element that has not been measured is first measured with unlimited
        /// space.
        /// </summary>
        private static Size GetElementPixelSize(UIElement element)
        {
            Matrix transformToDevice;
            var source = PresentationSource.FromVisual(element);
            if (source != null)
                transformToDevice = source.CompositionTarget.TransformToDevice;
            else
                using (var source2 = new HwndSource(new HwndSourceParameters()))
                    transformToDevice = source2.CompositionTarget.TransformToDevice;

            if (element.DesiredSize == new Size())
                element.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            return (Size)transformToDevice.Transform((Vector)element.DesiredSize);
        }

        /// <summary>
        /// The same conversion, applied to a given size instead of the element's desired size.
        /// </summary>
        private static Size GetElementPixelSize2(UIElement element, Size sz)
        {
            Matrix transformToDevice;
            var source = PresentationSource.FromVisual(element);
            if (source != null)
                transformToDevice = source.CompositionTarget.TransformToDevice;
            else
                using (var source2 = new HwndSource(new HwndSourceParameters()))
                    transformToDevice = source2.CompositionTarget.TransformToDevice;
            return (Size)transformToDevice.Transform((Vector)sz);
        }

        /// <summary>
        /// Each click closes any settings window that is open, reloads the settings from file and
        /// opens a fresh window. It needs a prior Init with a non-null model.
        /// </summary>
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            var hwnd = OwnerHwnd;
            // Close Settings Form
            if (_settWnd != null)
            {
                _settWnd.Close();
                _settWnd = null;
            }
            _dm.ReadPluginSettingsFromFile();
            _settWnd = new PluginSettingsWnd();
            _settWnd.Init(hwnd, _dm);
            if (GetSettingWndPos != null)
            {
                System.Drawing.Point pos = GetSettingWndPos();
                // A position whose X or Y is zero is treated as unknown, and the window keeps its
                // default placement.
                if (pos.X != 0 && pos.Y != 0)
                {
                    // Clamps the window inside the combined bounds of all screens so it cannot
                    // open off-screen. Its handle is made first: only then is it sized to its
                    // content, so that ActualWidth and ActualHeight are known.
                    new WindowInteropHelper(_settWnd).EnsureHandle();
                    System.Drawing.Size r = GetScreensSize();
                    // Only the right and bottom edges are clamped. For example, with screens
                    // ending at x 1920, pos.X 1800 and a window 300 wide, X becomes 1620.
                    if (pos.X + _settWnd.ActualWidth > r.Width)
                        pos.X = r.Width - (Int32)_settWnd.ActualWidth;
                    if (pos.Y + _settWnd.ActualHeight > r.Height)
                        pos.Y = r.Height - (Int32)_settWnd.ActualHeight;
                    _settWnd.Left = pos.X;
                    _settWnd.Top = pos.Y;
                }
            }
            _settWnd.Show();
        }

        internal void OnClosingPlugin()
        {
            if (_dm != null)
                _dm.MainFormScaleChanged -= DmOnMainFormScaleChanged;

            if (_sbHideCP != null)
                _sbHideCP.Completed -= new EventHandler(HideCLosePanel_Completed);

            // If SettingsForm opened - close it
            if (_settWnd != null)
            {
                _settWnd.Close();
                _settWnd = null;
            }
        }

        /// <summary>
        /// Returns the right-most and bottom-most edges over all screens, not their sum. For
        /// example, two 1920x1080 screens side by side give 3840x1080.
        /// </summary>
        private static System.Drawing.Size GetScreensSize()
        {
            Int32 width = 0;
            Int32 height = 0;
            for (Int32 i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
            {
                System.Drawing.Rectangle r = System.Windows.Forms.Screen.AllScreens[i].Bounds;
                width = Math.Max(width, r.X + r.Width);
                height = Math.Max(height, r.Y + r.Height);
            }
            return new System.Drawing.Size(width, height);
        }

        /// <summary>
        /// Sets the row count. When a target list height is given, it resizes by the difference to
        /// that height; otherwise it only clamps the current height to the new depth.
        /// </summary>
        internal void MarketDepthChanged(Int32 marketDepth, Double? l2Height = null)
        {
            _marketDepth = marketDepth;
            Double deltaHeight = 0;
            if (l2Height != null)
                deltaHeight = (Double)l2Height - ScrollL2Items.Height;
            ResizeH(deltaHeight);
        }

        private void UpdateGrdDepthOfMarketH()
        {
            // The grid height follows the list: 64 plus the list height. The cached pixel size at
            // index 1 is replaced, so the reported total includes the change.
            grdDepthOfMarket.Height = grdDepthOfMarketBaseH + ScrollL2Items.Height;

            if (ArStackItemSize.Length > 1)
            {
                Size sz = new Size(grdDepthOfMarket.Width, grdDepthOfMarket.Height);
                Size szPx = GetElementPixelSize2(grdDepthOfMarket, sz);
                _arStackItemSize[1] = szPx;
            }

            CallOnSizeChanged();
        }


        #region "ClosePanel Effectes"

        private Boolean _isSbHideCP_Completed;
        private TimeSpan _sbHideCP_Duration;
        private DateTime _sbHideCP_BeginsAt;
        private Storyboard _sbShowCP;
        private Storyboard _sbHideCP;

        private void brdrClosePanel_MouseLeave(object sender, MouseEventArgs e)
        {
            brdrClosePanel.Visibility = Visibility.Collapsed;
            if (_sbHideCP != null)
            {
                // The hide storyboard restarts only if its last run signalled Completed or at
                // least 600 ms have passed since that run began.
                if (_isSbHideCP_Completed == false)
                    _isSbHideCP_Completed = _sbHideCP_BeginsAt + _sbHideCP_Duration < DateTime.Now; // wait at least _sbHideCP_Duration ...
                if (_isSbHideCP_Completed)
                {
                    _isSbHideCP_Completed = false;
                    _sbHideCP_BeginsAt = DateTime.Now;
                    _sbHideCP.Begin();
                }
            }
        }

        private void HideCLosePanel_Completed(object sender, EventArgs e)
        {
            _isSbHideCP_Completed = true;
        }

        private void imgCloseEtc_MouseEnter(object sender, MouseEventArgs e)
        {
            brdrClosePanel.Visibility = Visibility.Visible;
            if (_sbShowCP != null)
                _sbShowCP.Begin();
        }
        #endregion "ClosePanel Effectes"

        private void upDownPendingPrice_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A cleared value is replaced with 0, so the price box never holds null.
            if (e.NewValue == null)
                upDownPendingPrice.Value = 0;
        }

        private void thumbResize_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            ResizeH(e.VerticalChange);
        }

        private void thumbResize_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // The new list height goes to the model only when the drag ends, not on every step.
            if (_dm != null)
                _dm.Level2ControlHeightChanged(ScrollL2Items.Height);
        }
        /// <summary>
        /// Clamps the list height to between min(depth, 5)*18 and depth*18. With depth 10 that is
        /// 90 to 180, so a drag to 200 gives 180 and a drag to 50 gives 90. Depth 3 gives 54 for
        /// both bounds.
        /// </summary>
        private void ResizeH(Double verticalChange)
        {
            Double calcHeight = ScrollL2Items.Height + verticalChange;

            Double fullHeight = _marketDepth * l2ItemH;
            Double minHeight = Math.Min(_marketDepth, _minMarketDepth) * l2ItemH;

            if (calcHeight >= fullHeight)
                ScrollL2Items.Height = fullHeight;
            else if (calcHeight <= minHeight)
                ScrollL2Items.Height = minHeight;
            else
                ScrollL2Items.Height = calcHeight;

            UpdateGrdDepthOfMarketH();
        }
    }
}
