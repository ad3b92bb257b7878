/*
 * Embeds a WPF trading panel (BaseCtrl inside an ElementHost) into an external trader window by
 * making this WinForms control a native child of that window, or shows the panel in a separate
 * FloatingWnd when undocked. The constructor hooks the ChartDataModel's events, and Attach must
 * run next: it reparents the control, picks and applies plugin settings, and subscribes to the
 * adapter's feed events. All instances share a static list of data models and a static snapshot of
 * the last closed panel, which a later Attach may reuse. Settings are stored in
 * ConfigurationLoader under symbol, timeframe and account server. A one-second timer turns a Green
 * traffic light Yellow once no tick has arrived for 60 seconds, and OnCloseApp tears everything
 * down and exits the application.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using SelveRel.Extended;
using System.Windows.Forms;
using SelveRel.Lrp;
using SelveRel.OneClickTrading.NET.Core;
using SelveRel.OneClickTrading.NET.Core.Settings;
using SelveRel.OneClickTrading.NET.ChartModel;
using SelveRel.Extended.Events;
using System.Timers;

namespace SelveRel.OneClickTrading.NET.WpfBlackSkin
{
    public class wpfHosterCtrl : UserControl
    {
        /// <summary>
        /// Shared by all instances; held while OnApplySettingsToAllPlugins walks _lstPluginDM.
        /// </summary>
        private static object _syncSettingsObj = new object();
        /// <summary>
        /// Each constructed control adds its data model here, and OnCloseApp removes it, so the
        /// list spans every open panel in the process.
        /// </summary>
        private static List<ChartDataModel> _lstPluginDM = new List<ChartDataModel>();
        /// <summary>
        /// Snapshot of the most recently closed panel. SetDefaultOrPreviousCfgOnStart reads it once
        /// and then clears it, whether or not it matched.
        /// </summary>
        private static LatestClosedPluginSettings _latestClosedPS = null;

        /// <summary>
        /// Keeps the data model's tick handling and the _lastTickComeTime update together as one
        /// step.
        /// </summary>
        private readonly object SyncObj = new object();

        private OneClickTrader _trader;
        private OneClickTraderGuiAdapter _traderGuiAdapter;

        internal ChartDataModel _dm;
        private FloatingWnd _floatingWnd;
        /// <summary>
        /// Starts true because InitializeComponent places baseCtrl2 inside elementHost1;
        /// OnDockChanged flips it.
        /// </summary>
        private bool _isDocked = true;

        private readonly System.Timers.Timer _timer;
        /// <summary>
        /// Seeded with midnight today, so the first timer check sees a gap far above 60 seconds.
        /// Constructed at 10:00, the gap is 10 hours, and any Green light turns Yellow until a real
        /// tick arrives.
        /// </summary>
        private DateTime _lastTickComeTime;
        /// <summary>
        /// Tick silence allowed before Green drops to Yellow.
        /// </summary>
        private TimeSpan _diffGreenYellow = TimeSpan.FromSeconds(60);



        public wpfHosterCtrl()
        {
            InitializeComponent();
            _floatingWnd = new FloatingWnd();
            _floatingWnd.LocationChanged += FloatingWndOnLocationChanged;


            // Lets the hosting WinForms control follow the WPF panel's size while docked.
            baseCtrl2.BaseControl_SizeChanged += BaseControlSizeChanged;

            _dm = new ChartDataModel();
            _dm.CloseApp += OnCloseAppFromDM;
            _dm.DockChanged += OnDockChanged;
            _dm.AlwaysOnTopChanged += OnAlwaysOnTopChanged;
            _dm.SaveDefaultConfiguration += SaveDefaultConfiguration;
            _dm.NeedToStoreSettingsBySymbAndTimeframe += OnNeedToStoreSettingsBySymbAndTimeframe;
            _dm.ApplySettingsToAllPlugins += OnApplySettingsToAllPlugins;
            _dm.MarketDepthChanged += OnMarketDepthChanged;
            _dm.NeedToChangeSubscriptionDepth += OnNeedToChangeSubscriptionDepth;
            _dm.UnSubscribeOnSymbol += UnSubscribeOnSymbol;
            _dm.SubscribeOnSymbol += SubscribeOnSymbol;

            // Registers this panel so settings broadcast from any panel reach it.
            _lstPluginDM.Add(_dm);

            _lastTickComeTime = DateTime.Today;
            // SynchronizingObject makes Elapsed run on this control's UI thread, so TimerOnElapsed
            // can touch _dm the same way the other UI handlers do.
            _timer = new System.Timers.Timer(1000) { SynchronizingObject = this };
            _timer.Elapsed += TimerOnElapsed;
            _timer.Start();
        }


        /// <summary>
        /// Only Green is downgraded; Red and Yellow stay as they are. With the last tick at
        /// 12:00:00, the check at 12:01:01 sees 61 s &gt; 60 s and sets Yellow.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            if (DateTime.Now - _lastTickComeTime > _diffGreenYellow && _dm != null && _dm.TrafficLightVal == TrafficLightEnum.Green)
            {
                _dm.TrafficLightVal = TrafficLightEnum.Yellow;
            }
        }

        /// <summary>
        /// Unlike its neighbours this has no null check, so it relies on Attach having created
        /// _traderGuiAdapter before the data model raises the event.
        /// </summary>
        private void OnNeedToChangeSubscriptionDepth(int oldDepth, int newDepth)
        {
            _traderGuiAdapter.ChangeSubscriptionDepth(_dm.L2Required, _dm.SymbolPlusPostfix, oldDepth, newDepth, _dm.IsDemo, _dm.ConnType);
        }

        /// <summary>
        /// The guards cover events raised before Attach or after OnCloseApp has set _dm to null.
        /// </summary>
        private void UnSubscribeOnSymbol()
        {
            if (_dm != null && _traderGuiAdapter != null)
            {
                _traderGuiAdapter.UnSubscribeOnSymbol(_dm.L2Required, _dm.SymbolPlusPostfix, _dm.MarketDepth, _dm.IsDemo, _dm.ConnType);
            }
        }

        private void SubscribeOnSymbol()
        {
            if (_dm != null && _traderGuiAdapter != null)
            {
                _traderGuiAdapter.SubscribeOnSymbol(_dm);
            }
        }

        private void OnMarketDepthChanged(int marketDepth)
        {
            if(baseCtrl2 != null)
            {
                // Passes null for the second argument, whereas SetDefaultOrPreviousCfgOnStart
                // passes the stored Level2ControlHeight.
                baseCtrl2.MarketDepthChanged(marketDepth, null);
            }
        }

        /// <summary>
        /// Static, so any panel's request reaches every registered data model, including the one
        /// that raised it.
        /// </summary>
        private static void OnApplySettingsToAllPlugins(PluginSettings pluginSettings)
        {
            lock (_syncSettingsObj)
            {
                foreach (var chartDataModel in _lstPluginDM)
                {
                    try
                    {
                        // The flags are false here but true at start-up; each model's failure is
                        // swallowed so the remaining panels still get the settings.
                        chartDataModel.ApplyPluginSettings(pluginSettings, false, false);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void FloatingWndOnLocationChanged(object sender, EventArgs eventArgs)
        {
        }

        /// <summary>
        /// Finds the saved entry with the same symbol, timeframe and account server, or appends a
        /// new one, and overwrites it with the current settings. Nothing is saved when there is no
        /// data model or no symbol.
        /// </summary>
        private void OnNeedToStoreSettingsBySymbAndTimeframe()
        {
            if (_dm == null || string.IsNullOrEmpty(_dm.SymbolLong))
                return;

            if (ConfigurationLoader.Instance.LstPluginSettings == null)
                ConfigurationLoader.Instance.LstPluginSettings = new List<PluginSettings>();

            int index = -1;

            for (int i = 0; i < ConfigurationLoader.Instance.LstPluginSettings.Count; i++)
            {
                if (ConfigurationLoader.Instance.LstPluginSettings[i].Symbol == _dm.SymbolLong
                    && ConfigurationLoader.Instance.LstPluginSettings[i].TimeFrame == _dm.TimeFrame
                    && ConfigurationLoader.Instance.LstPluginSettings[i].AccountServer == _dm.AccountServer)
                {
                    index = i;
                    break;
                }
            }

            if (index < 0)
            {
                // The blank PluginSettings only creates a slot; the next steps replace it.
                ConfigurationLoader.Instance.LstPluginSettings.Add(new PluginSettings());
                index = ConfigurationLoader.Instance.LstPluginSettings.Count - 1;
            }

            // The slot now holds whatever CurrentPluginSettings returns. The key fields and window
            // position below are written onto that stored object.
            ConfigurationLoader.Instance.LstPluginSettings[index] = _dm.CurrentPluginSettings;

            ConfigurationLoader.Instance.LstPluginSettings[index].Symbol = _dm.SymbolLong;
            ConfigurationLoader.Instance.LstPluginSettings[index].TimeFrame = _dm.TimeFrame;
            ConfigurationLoader.Instance.LstPluginSettings[index].AccountServer = _dm.AccountServer;


            try
            {
                // NaN coordinates mean the floating window has no position yet, so null is stored
                // and start-up will leave its position alone.
                if (double.IsNaN(_floatingWnd.Left) || double.IsNaN(_floatingWnd.Top))
                {
                    ConfigurationLoader.Instance.LstPluginSettings[index].FloatingWndLeft = null;
                    ConfigurationLoader.Instance.LstPluginSettings[index].FloatingWndTop = null;
                }
                else
                {
                    // The cast truncates, so a Left of 100.7 is saved as 100.
                    ConfigurationLoader.Instance.LstPluginSettings[index].FloatingWndLeft = (int)_floatingWnd.Left;
                    ConfigurationLoader.Instance.LstPluginSettings[index].FloatingWndTop = (int)_floatingWnd.Top;
                }
            }
            catch
            {
                ConfigurationLoader.Instance.LstPluginSettings[index].FloatingWndLeft = null;
                ConfigurationLoader.Instance.LstPluginSettings[index].FloatingWndTop = null;
            }

            ConfigurationLoader.Save();
        }

        /// <summary>
        /// Stores the model's default settings as the global default and writes demo and live
        /// connection settings for ECN, STP and CRYPTO under the MetaCompany name. It then saves
        /// and asks the host to reconnect with the new values.
        /// </summary>
        private void SaveDefaultConfiguration()
        {
            ConfigurationLoader.Instance.DefaultPluginSettings = (PluginSettings)_dm._defaultPluginSettingsDM.Clone();

            ConfigurationLoader.Instance.SetConnectionSett(_dm.MetaCompany.ToString(), ConnectionType.ECN, true, _dm.ConnectionEcnDemo);
            ConfigurationLoader.Instance.SetConnectionSett(_dm.MetaCompany.ToString(), ConnectionType.ECN, false, _dm.ConnectionEcnLive);

            ConfigurationLoader.Instance.SetConnectionSett(_dm.MetaCompany.ToString(), ConnectionType.STP, true, _dm.ConnectionStpDemo);
            ConfigurationLoader.Instance.SetConnectionSett(_dm.MetaCompany.ToString(), ConnectionType.STP, false, _dm.ConnectionStpLive);

            ConfigurationLoader.Instance.SetConnectionSett(_dm.MetaCompany.ToString(), ConnectionType.CRYPTO, true, _dm.ConnectionCryptoDemo);
            ConfigurationLoader.Instance.SetConnectionSett(_dm.MetaCompany.ToString(), ConnectionType.CRYPTO, false, _dm.ConnectionCryptoLive);

            ConfigurationLoader.Save();

            // Null before Attach and after OnCloseApp, so a reconnect only happens for an attached
            // panel.
            if (ReconnectCallback != null)
            {
                ReconnectCallback(_dm.MetaCompany.ToString(), _dm.L2Required, _dm.IsServerAllowed, _dm.IsDemo, _dm.ConnType,
                    _dm.SymbolPostfix, _dm.SymbolPlusPostfix);
            }
        }

        /// <summary>
        /// The order matters: the adapter is created first, the control is hidden while its native
        /// window becomes a child of the trader's window, then settings are applied and events
        /// hooked, and only then is it shown. Returns the same data model the constructor created.
        /// </summary>
        internal ChartDataModel Attach(OneClickTrader trader, ReconnectDelegate reconnectCallback)
        {
            _trader = trader;
            _traderGuiAdapter = new OneClickTraderGuiAdapter(trader, this);

            var hWnd = new LPtr(this.Handle);
            Hide();
            BorderStyle = BorderStyle.FixedSingle;
            // Moves the control to the top-left of its new parent; BoundsSpecified.Location leaves
            // the size untouched.
            this.SetBounds(0, 0, 0, 0, BoundsSpecified.Location);

            _hostHandle = (IntPtr) trader.Hwnd;
            IntPtr child = Handle;

            // The child's style is replaced entirely so it behaves as an embedded child. The host
            // only gains WS_CLIPCHILDREN, so its own painting skips the area the panel covers.
            WinApiStaff.SetWindowLong(child, WinApiStaff.GWL_STYLE, WinApiStaff.WS_CHILD | WinApiStaff.WS_VISIBLE | WinApiStaff.WS_CLIPCHILDREN);
            WinApiStaff.SetWindowLong(_hostHandle, WinApiStaff.GWL_STYLE, WinApiStaff.GetWindowLong(_hostHandle, WinApiStaff.GWL_STYLE) | WinApiStaff.WS_CLIPCHILDREN);

            WinApiStaff.SetParent(child, _hostHandle);

            if (_dm != null)
            {
                _dm.InitAfterAttach(trader);
                // Settings are applied before the adapter events below are hooked, so no tick or
                // symbol event reaches _dm before it is configured.
                SetDefaultOrPreviousCfgOnStart();
            }
            _traderGuiAdapter.Closing += TraderOnClosing;
            _traderGuiAdapter.Tick += TraderOnTick;
            _traderGuiAdapter.MetaSymbolInfo += TraderMetaSymbolInfo;
            _traderGuiAdapter.MarginInfo += TraderMarginInfo;
            _traderGuiAdapter.SwapRateInfo += TraderSwapRateInfo;
            _traderGuiAdapter.FeedStarted += TraderFeedStarted;
            _traderGuiAdapter.FeedStopped += TraderFeedStopped;
            _traderGuiAdapter.NewVersionInfo += VersionCheckerGotNewVersionInfo;

            // baseCtrl2 receives the host handle and a callback that reports where the settings
            // window should open.
            baseCtrl2.Init(_dm);
            baseCtrl2.OwnerHwnd = _hostHandle;
            baseCtrl2.GetSettingWndPos = WndLocation;
            ReconnectCallback = reconnectCallback;
            Show();
            return _dm;
        }

        private void VersionCheckerGotNewVersionInfo(object sender, NewVersionInfoEventArgs e)
        {
            _dm.CheckVersion2(e);
        }

        private void TraderMarginInfo(object sender, MarginInfoEventArgs e)
        {
            _dm.MarginChanged(e);
        }

        private void TraderSwapRateInfo(object sender, SwapCurrencyRateEventArgs e)
        {
            _dm.SwapCurrencyRateChanged(e);
        }

        /// <summary>
        /// The feed start shows Yellow; this file sets Green nowhere, and TimerOnElapsed later
        /// brings Green back to Yellow.
        /// </summary>
        private void TraderFeedStarted()
        {
            _dm.TrafficLightVal = TrafficLightEnum.Yellow;
        }

        private void TraderFeedStopped()
        {
            _dm.TrafficLightVal = TrafficLightEnum.Red;
        }

        /// <summary>
        /// Picks settings by precedence: the last closed panel's snapshot if symbol, host window
        /// and account server match (timeframe is ignored), then an exact saved match, then a match
        /// on symbol and timeframe only, then a clone of the global default.
        /// </summary>
        private void SetDefaultOrPreviousCfgOnStart()
        {
            _dm.CopyConnectionSettingsFromConfiguration();

            PluginSettings plugSettings = null;

            if(_latestClosedPS != null)
            {
                if (_latestClosedPS.Symbol == _dm.SymbolLong
                    && _latestClosedPS.HostHwnd == _trader.Hwnd
                    && _latestClosedPS.AccountServer == _dm.AccountServer)
                {
                    plugSettings = (PluginSettings)_latestClosedPS.PlgnSettings.Clone();
                }

                // Cleared even on a mismatch, so a snapshot is offered to only one newly attached
                // panel.
                _latestClosedPS = null;
            }

            if (plugSettings == null)
            {
                plugSettings = GetPluginSettingBySymbolAndTimeframeAndAccountserver();
            }

            if (plugSettings == null)
            {
                plugSettings = GetPluginSettingBySymbolAndTimeframe();
            }

            if (plugSettings == null)
            {
                plugSettings = (PluginSettings)ConfigurationLoader.Instance.DefaultPluginSettings.Clone();
            }

            // Market depth comes from the connection configuration for this company, connection
            // type and demo flag, not from the plugin settings, and is set before
            // ApplyPluginSettings runs.
            _dm.MarketDepth = ConfigurationLoader.Instance.GetMarketDepth(_dm.MetaCompany.ToString(), _dm.ConnType, _dm.IsDemo);


            _dm.ApplyPluginSettings(plugSettings, true, true);


            if (_floatingWnd != null)
            {
                // The saved position is restored only when both coordinates were stored.
                if (plugSettings.FloatingWndLeft != null && plugSettings.FloatingWndTop != null)
                {
                    _floatingWnd.Left = plugSettings.FloatingWndLeft.Value;
                    _floatingWnd.Top = plugSettings.FloatingWndTop.Value;
                }
            }


            baseCtrl2.MarketDepthChanged(_dm.MarketDepth, plugSettings.Level2ControlHeight);
        }

        /// <summary>
        /// Returns a clone of the first entry matching symbol, timeframe and account server, or
        /// null when the list is null or nothing matches.
        /// </summary>
        private PluginSettings GetPluginSettingBySymbolAndTimeframeAndAccountserver()
        {
            PluginSettings plugSettings = null;

            if (ConfigurationLoader.Instance.LstPluginSettings != null)
            {
                for (int i = 0; i < ConfigurationLoader.Instance.LstPluginSettings.Count; i++)
                {
                    if (ConfigurationLoader.Instance.LstPluginSettings[i].Symbol == _dm.SymbolLong
                        && ConfigurationLoader.Instance.LstPluginSettings[i].TimeFrame == _dm.TimeFrame
                        && ConfigurationLoader.Instance.LstPluginSettings[i].AccountServer == _dm.AccountServer)
                    {
                        plugSettings = (PluginSettings)ConfigurationLoader.Instance.LstPluginSettings[i].Clone();
                        break;
                    }
                }
            }

            return plugSettings;
        }

        /// <summary>
        /// Fallback that ignores the account server, so settings saved under another server still
        /// apply to the same symbol and timeframe.
        /// </summary>
        private PluginSettings GetPluginSettingBySymbolAndTimeframe()
        {
            PluginSettings plugSettings = null;

            if (ConfigurationLoader.Instance.LstPluginSettings != null)
            {
                for (int i = 0; i < ConfigurationLoader.Instance.LstPluginSettings.Count; i++)
                {
                    if (ConfigurationLoader.Instance.LstPluginSettings[i].Symbol == _dm.SymbolLong
                        && ConfigurationLoader.Instance.LstPluginSettings[i].TimeFrame == _dm.TimeFrame)
                    {
                        plugSettings = (PluginSettings)ConfigurationLoader.Instance.LstPluginSettings[i].Clone();
                        break;
                    }
                }
            }

            return plugSettings;
        }

        private void TraderMetaSymbolInfo(object sender, MetaSymbolInfoEventArgs e)
        {
            _dm.TraderOnMetaSymbolInfo(e);
        }

        /// <summary>
        /// Returns the point where the settings window should open: the right edge of the panel, in
        /// 96-DPI units. Returns (0,0) when floating and no floating window exists.
        /// </summary>
        internal System.Drawing.Point WndLocation()
        {
            var pt = new System.Drawing.Point();
            if (_isDocked)
            {
                // Location is 0,0 after Attach, so this yields the control's screen top-left;
                // adding Width moves it to the right edge.
                pt = PointToScreen(Location);
                pt.X += Width;

                float dpiX;
                float dpiY;
                using (var g = CreateGraphics())
                {
                    dpiX = g.DpiX;
                    dpiY = g.DpiY;
                }

                // Converts device pixels to 96-DPI units; at 144 DPI a screen X of 1500 becomes
                // 1500 * 96 / 144 = 1000.
                pt.X = (int)(pt.X * 96 / dpiX);
                pt.Y = (int)(pt.Y * 96 / dpiY);
            }
            else
            {
                if(_floatingWnd != null)
                    pt = new System.Drawing.Point((int)(_floatingWnd.Left + _floatingWnd.ActualWidth), (int)_floatingWnd.Top);
            }

            return pt;
        }


        private void TraderOnTick(object sender, TickEventArgs tickEventArgs)
        {
            lock (SyncObj)
            {
                _dm.TraderOnTick(tickEventArgs);
                // The timestamp is taken after the data model has processed the tick.
                _lastTickComeTime = DateTime.Now;
            }
        }


        /// <summary>
        /// The host is closing, so OnCloseApp runs without the unsubscribe that OnCloseAppFromDM
        /// does first.
        /// </summary>
        private void TraderOnClosing(object sender, EventArgs eventArgs)
        {
            OnCloseApp();
        }

        private void OnDockChanged(bool isDocked)
        {
            // Repeated notifications with the same state do nothing.
            if (_isDocked == isDocked)
                return;

            _isDocked = isDocked;

            if (_isDocked)
            {
                // Hiding first keeps the control from showing an empty frame while baseCtrl2 moves
                // back from the floating window into elementHost1.
                Hide();
                _floatingWnd.RemoveControl(baseCtrl2);
                _floatingWnd.Hide();

                elementHost1.Child = baseCtrl2;

                Show();
            }
            else
            {
                elementHost1.Child = null;
                // Collapsing to 0×0 makes the embedded child take no space in the host window
                // while the panel floats.
                Size = new System.Drawing.Size(0, 0);
                _floatingWnd.Init(baseCtrl2, _hostHandle, _dm);
                _floatingWnd.Show();
            }
        }

        private void OnAlwaysOnTopChanged(bool isAlwaysOnTop)
        {
            if (_floatingWnd != null)
                _floatingWnd.Topmost = isAlwaysOnTop;
        }

        /// <summary>
        /// Closing from the panel itself also drops the symbol subscription before teardown.
        /// </summary>
        private void OnCloseAppFromDM()
        {
            UnSubscribeOnSymbol();
            OnCloseApp();
        }

        /// <summary>
        /// Saves the configuration, then runs the teardown on the UI thread through Invoke and
        /// finally calls Application.Exit.
        /// </summary>
        private void OnCloseApp()
        {
           ConfigurationLoader.Save();

            Invoke(new MethodInvoker(() =>
            {
                Hide();
                if (baseCtrl2 != null)
                {
                    baseCtrl2.OnClosingPlugin();
                }

                if (_trader != null && _dm != null)
                {
                    // The snapshot must be taken here, before _dm is cleared below;
                    // SetDefaultOrPreviousCfgOnStart clones its settings when a later panel
                    // attaches.
                    _latestClosedPS = new LatestClosedPluginSettings();
                    _latestClosedPS.Symbol = _dm.SymbolLong;
                    _latestClosedPS.AccountServer = _dm.AccountServer;
                    _latestClosedPS.HostHwnd = _trader.Hwnd;
                    _latestClosedPS.PlgnSettings = _dm.CurrentPluginSettings;
                }

                if (_floatingWnd != null)
                {
                    _floatingWnd.LocationChanged -= FloatingWndOnLocationChanged;
                    _floatingWnd.RemoveControl(baseCtrl2);
                    _floatingWnd.Close();
                }

                if (_dm != null)
                {
                    // The model's resources are released before its event handlers are removed.
                    _dm.CleareResources();

                    _dm.CloseApp -= OnCloseAppFromDM;
                    _dm.DockChanged -= OnDockChanged;
                    _dm.AlwaysOnTopChanged -= OnAlwaysOnTopChanged;
                    _dm.SaveDefaultConfiguration -= SaveDefaultConfiguration;
                    _dm.NeedToStoreSettingsBySymbAndTimeframe -= OnNeedToStoreSettingsBySymbAndTimeframe;
                    _dm.ApplySettingsToAllPlugins -= OnApplySettingsToAllPlugins;
                    _dm.MarketDepthChanged -= OnMarketDepthChanged;
                    _dm.NeedToChangeSubscriptionDepth -= OnNeedToChangeSubscriptionDepth;
                    _dm.UnSubscribeOnSymbol -= UnSubscribeOnSymbol;
                    _dm.SubscribeOnSymbol -= SubscribeOnSymbol;

                    try {
                        _lstPluginDM.Remove(_dm);
                    }
                    catch{}

                    _dm = null;
                }

                if (baseCtrl2 != null)
                {
                    baseCtrl2.BaseControl_SizeChanged -= BaseControlSizeChanged;
                    baseCtrl2.GetSettingWndPos = null;
                }

                if (_traderGuiAdapter != null)
                {
                    _traderGuiAdapter.Closing -= TraderOnClosing;
                    _traderGuiAdapter.Tick -= TraderOnTick;
                    _traderGuiAdapter.MetaSymbolInfo -= TraderMetaSymbolInfo;
                    _traderGuiAdapter.MarginInfo -= TraderMarginInfo;
                    _traderGuiAdapter.SwapRateInfo -= TraderSwapRateInfo;
                    _traderGuiAdapter.FeedStarted -= TraderFeedStarted;
                    _traderGuiAdapter.FeedStopped -= TraderFeedStopped;
                    _traderGuiAdapter.NewVersionInfo -= VersionCheckerGotNewVersionInfo;
                }

                ReconnectCallback = null;
                _trader = null;
                IntPtr child = Handle;
                // A zero parent detaches the native window from the trader's window before Dispose
                // destroys it.
                WinApiStaff.SetParent(child, new IntPtr(0));
                Dispose();

            }));
            // Runs after Invoke has returned, when the teardown on the UI thread has finished.
            Application.Exit();
        }


        /// <summary>
        /// Copies the WPF panel's size while docked, rounding the double values. Math.Round rounds
        /// halves to even, so 120.5 gives 120 and 121.5 gives 122. While floating the control stays
        /// 0×0.
        /// </summary>
        void BaseControlSizeChanged(System.Windows.Size size)
        {
            if (_isDocked)
            {
                var sz = new System.Drawing.Size((int) Math.Round(size.Width), (int) Math.Round(size.Height));
                Size = sz;
            }
            else
            {
                Size = new System.Drawing.Size(0, 0);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                // Disposing the timer stops the once-a-second traffic-light checks.
                _timer.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.baseCtrl2 = new SelveRel.OneClickTrading.NET.WpfBlackSkin.BaseCtrl();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.AutoSize = true;
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = this.baseCtrl2;
            this.elementHost1.BackColor = System.Drawing.Color.FromArgb(38, 38, 41);
            // 
            // wpfHosterCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.elementHost1);
            this.Name = "wpfHosterCtrl";
            this.AutoSize = true;
            this.ResumeLayout(false);

        }

        #endregion

        private IContainer components = null;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private BaseCtrl baseCtrl2;
        /// <summary>
        /// Assigned in Attach and cleared in OnCloseApp; SaveDefaultConfiguration calls it only
        /// when set.
        /// </summary>
        private ReconnectDelegate ReconnectCallback;
        /// <summary>
        /// The trader's window handle, taken in Attach; it is the native parent while docked and is
        /// passed to the floating window.
        /// </summary>
        private IntPtr _hostHandle;
    }
}
