/*
 * Keeps the state behind a one-click trading panel: quotes, a depth-of-market ladder, VWAP prices,
 * position, margin and swap figures. It turns them into display strings and runs order actions
 * through the attached trader. Data arrives through InitAfterAttach, TraderOnTick,
 * TraderOnMetaSymbolInfo, MarginChanged and SwapCurrencyRateChanged, which rebuild the ladder and
 * prices and then raise ModelUpdated or MarginUpdated. An order button checks that the meta feed
 * has started, may show a confirmation whose exact message text later picks the action in
 * OnOperationConfirmed, and then runs the trader call on a background task with the controls
 * disabled. Setting changes raise NeedToStoreSettingsBySymbAndTimeframe unless
 * EnableStoreSettingsBySymbAndTimeframe is switched off for a bulk update.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using SelveRel.Extended;
using SelveRel.Extended.Events;
using SelveRel.OneClickTrading.NET.Core;
using SelveRel.OneClickTrading.NET.Core.Settings;
using SelveRel.OneClickTrading.NET.WpfBlackSkin;

namespace SelveRel.OneClickTrading.NET.ChartModel
{
    /// <summary>
    /// Members are reached from the caller's thread and from the background tasks started by
    /// RunAsyncAndDisableGUI. The only lock held anywhere in the class guards the depth-of-market
    /// list.
    /// </summary>
    internal class ChartDataModel
    {
        /// <summary>
        /// Label for Orders. Val="OCT" - One Click Trader
        /// </summary>
        private static readonly string _Comment = "OCT";

        /// <summary>
        /// These formats are used by VolumeSumToString. F0 is for sums of 100M and more, shown in
        /// millions, and for sums in thousands. F2 is for 1M to under 10M, and F1 is for 10M to
        /// under 100M.
        /// </summary>
        internal const string VolFormat = "F0";
        internal const string VolMioLess10Format = "F2";
        internal const string VolMioMoreThan10Format = "F1";

        /// <summary>
        /// This lock is taken by the MarketDepth setter, the LstDepthOfMarket getter and
        /// SetDepthOfMarket. Because it is public, view code can take the same lock while it
        /// enumerates the list.
        /// </summary>
        public object _objDepthOfMarketLocker = new object();

        /// <summary>
        /// Mt4Spread uses the F0 format for spreads of 1000 or more and F1 for anything smaller.
        /// </summary>
        private string spreadFormat0 = "F0";
        private string spreadFormat1 = "F1";
        private string plFormat = "N2";
        private string swapFormat = "N2";
        private string mrgnLvlFormat = "N2";
        private string positionMioFormat = "N0";

        /// <summary>
        /// This is the number of ladder rows. The setter clamps it to between 1 and the configured
        /// maximum, but it stays 0 until a positive value is assigned.
        /// </summary>
        private int _marketDepth;
        private List<DepthOfMarketItem> _lstDepthOfMarket;
        /// <summary>
        /// These hold copies of the last tick's bid and ask ladders. They start empty so that
        /// SetDepthOfMarket and CalculateVWAP can run before any tick arrives.
        /// </summary>
        private QuoteEntry[] _Bids;
        private QuoteEntry[] _Asks;
        private TrafficLightEnum _trafficLightVal;
        private bool _l2Required;
        private int _priceLength;
        private bool _isWideSpread;
        private int _transparency;
        private decimal _mainFormScale;
        private string _lastError;
        private bool _isDocked;
        private bool _isAlwaysOnTop;
        private bool _isShowErrorMessage;
        private bool _isWriteFIXLogs;
        /// <summary>
        /// This is copied from the trader in InitAfterAttach. The first meta tick only counts while
        /// it is true.
        /// </summary>
        internal bool IsServerAllowed;
        /// <summary>
        /// This is set once, by the first TraderOnMetaSymbolInfo received while IsServerAllowed is
        /// true, and nothing in this class clears it. CheckIfMetaReady and IsControlEnabled depend
        /// on it.
        /// </summary>
        private bool _isMetaFirstTickCome;
        /// <summary>
        /// This flag is derived in the TrafficLightVal setter and is true for any light other than
        /// Red.
        /// </summary>
        private bool _isFdkConnected;
        private bool _isControlEnabled;
        private bool _isMsgBoxVisible;
        private bool _confirmUserAction;
        private OneClickTrader _trader;
        /// <summary>
        /// These are the volume totals over the rows currently built by SetDepthOfMarket, not over
        /// the whole ladder received.
        /// </summary>
        private double _bidVolumeSum;
        private double _askVolumeSum;
        /// <summary>
        /// The take-profit and stop-loss distances are kept in the user's units. CreateOrder and
        /// CreatePendingOrder scale them by 10^(1-Digits) into price offsets.
        /// </summary>
        private decimal _pendingTpValue;
        private decimal _pendingSlValue;
        /// <summary>
        /// This is the percentage used by RunCS, which converts it to an int before calling the
        /// trader.
        /// </summary>
        private decimal _csPercentage;
        private int _panelVisibilitySelectedIndex;
        private bool _level2Visible;
        /// <summary>
        /// NeedToChangeSubscriptionDepth is raised only while this flag is true.
        /// </summary>
        internal bool IsChangeSubscriptionDepthAllowed;
        /// <summary>
        /// These are the volume-weighted prices for the current Volume, recomputed on every tick
        /// and on every Volume change. Bid and Ask return them when IsVWAP is on.
        /// </summary>
        private PriceToStr _vwapBid;
        private PriceToStr _vwapAsk;
        /// <summary>
        /// The buy flag is set from the ask side and the sell flag from the bid side. Each becomes
        /// true when the requested volume is larger than all levels of that side together.
        /// </summary>
        private bool _isBuyVwapOverload;
        private bool _isSellVwapOverload;
        /// <summary>
        /// These hold the direction of the last best-price move: 1 for up, -1 for down, and 0 for
        /// no change or for the first price.
        /// </summary>
        internal int BidIsGrowing;
        internal int AskIsGrowing;
        private PriceToStr _simpleBestBid;
        private PriceToStr _simpleBestAsk;
        private double _high;
        private double _low;
        private double _buyPos;
        private double _sellPos;
        private double _buyAvg;
        private double _sellAvg;
        private double _PL;
        private double _swapBuyRate;
        private double _swapBuy;
        private double _swapSellRate;
        private double _swapSell;
        private double _mrgn;
        private double _mrgnLvl;
        private double _lotSize;
        private int _digits;
        private int _spreadDigits;
        private decimal _pendingPrice;
        private bool _isVWAP;
        private bool _isDepthOfMarketInMio;
        /// <summary>
        /// This queue holds the preset volumes, with a capacity of 8. StoreVolume adds the volume
        /// used for an order, and ArVolume returns the presets sorted.
        /// </summary>
        internal LimitedUniqueValueQueue _Volumes;
        private decimal _volume;
        private string _volumeStr;
        private Task _taskClickOnBtn;
        /// <summary>
        /// This is a plain delegate field rather than an event. ShowErrorMsg and CheckVersion2 show
        /// nothing while it is null.
        /// </summary>
        internal Action MsgBoxUpdated;

        internal event Action MarginUpdated;

        internal event Action ModelUpdated;

        internal event Action CloseApp;

        internal event Action ControlEnabledChanged;

        internal event global::System.Action<bool> DockChanged;

        internal event global::System.Action<bool> AlwaysOnTopChanged;

        internal event global::System.Action<int> TransparencyChanged;

        internal event global::System.Action MainFormScaleChanged;

        internal event Action NeedsToUpdatePluginSettingsOfView;

        internal event Action SaveDefaultConfiguration;

        internal event Action UpdateDefaultSettingsVM;

        internal event Action PriceLengthChanged;

        internal event Action SpreadLengthChanged;

        internal event global::System.Action<PluginSettings> ApplySettingsToAllPlugins;

        internal event Action<int> MarketDepthChanged;

        internal event Action L2RequiredChanged;

        internal event global::System.Action<int, int> NeedToChangeSubscriptionDepth;

        internal event Action TrafficLightChanged;

        internal event Action UnSubscribeOnSymbol;

        internal event Action SubscribeOnSymbol;

        /// <summary>
        /// For restoring previous version of UI [pending values, vol, pl]
        /// </summary>
        internal event global::System.Action NeedToStoreSettingsBySymbAndTimeframe;

        /// <summary>
        /// The Digits setter rebuilds this as "F" plus the digit count; for example, 3 digits gives
        /// "F3".
        /// </summary>
        private string _priceFormat = "F5";
        /// <summary>
        /// While this is false, StoreUI_Settings raises nothing. Bulk updates clear it, so many
        /// property setters produce at most one store at the end.
        /// </summary>
        private bool EnableStoreSettingsBySymbAndTimeframe;

        internal ChartDataModel()
        {
            // Storing is off while the constructor assigns through the property setters, and it is
            // switched back on just before the last two calls.
            EnableStoreSettingsBySymbAndTimeframe = false;

            TrafficLightVal = TrafficLightEnum.Red;
            // This is a no-op because _marketDepth already holds 0, so the setter's equality check
            // returns early. Depth stays 0, and no ladder rows are built, until a positive value
            // is assigned.
            MarketDepth = 0;
            IsDemo = false;

            // The field is written directly so that PriceLengthChanged is not raised. The value 7
            // is also the floor that the PriceLength setter enforces.
            _priceLength = 7;
            IsWideSpread = false;

            _vwapBid = new PriceToStr();
            _vwapAsk = new PriceToStr();

            _simpleBestBid = new PriceToStr();
            _simpleBestAsk = new PriceToStr();

            _lotSize = 1.0;

            _pendingPrice = 0;

            IsVWAP = false;

            IsDocked = true;
            IsAlwaysOnTop = false;
            IsShowErrorMessage = true;
            IsWriteFIXLogs = false;

            IsPendingOrderBuy = true;

            _isDepthOfMarketInMio = true;
            _Bids = new QuoteEntry[0];
            _Asks = new QuoteEntry[0];

            // Setting Volume to the lowest preset, 0.1, runs CalculateVWAP against the still-empty
            // arrays, so both VWAP prices start at 0.
            _Volumes = new LimitedUniqueValueQueue(8);

            _Volumes.InitFromArray((new decimal[] { 0.1m, 0.2m, 0.3m, 0.5m, 1, 2, 5, 10 }));
            Volume = _Volumes.GetTheLowest();

            // _l2Required is still false here, so the setter maps 2 to 3. The panel starts with
            // the pending orders panel shown and Level 2 hidden.
            PanelVisibilitySelectedIndex = 2;
            _confirmUserAction = true; // default

            _csPercentage = 100;

            // risk management
            _pendingTpValue = 0;
            _pendingSlValue = 0;

            // initial values
            _lstDepthOfMarket = new List<DepthOfMarketItem>();

            _bidVolumeSum = 0.0;
            _askVolumeSum = 0.0;

            // Going through the setter also clears every message box sub-flag and the message. It
            // requests enabled controls, but IsControlEnabled resolves to false because neither
            // feed is connected yet.
            IsMsgBoxVisible = false;
            _isMetaFirstTickCome = false;
            _isFdkConnected = false;
            IsServerAllowed = false;
            _isControlEnabled = false;

            BidIsGrowing = 0;
            AskIsGrowing = 0;

            _transparency = 100;
            _mainFormScale = 1.0M;

            EnableStoreSettingsBySymbAndTimeframe = true;

            ResetSwapRates();
            // _version must be filled here because NameAndVersion and BuildVersion read it.
            ReadCurrentVersion();
        }

        private void ResetSwapRates()
        {
            _swapBuyRate = 0.0;
            _swapSellRate = 0.0;
        }

        /// <summary>
        /// Example: with a configured maximum of 20, assigning 50 stores 20 and assigning -3 stores
        /// 1. Assigning the current value does nothing at all.
        /// </summary>
        internal int MarketDepth
        {
            get { return _marketDepth; }
            set
            {
                int oldDepth = _marketDepth;
                if (_marketDepth != value)
                {
                    if (value < 1)
                    {
                        _marketDepth = 1;
                    }
                    else
                    {
                        // The maximum depends on MetaCompany, ConnType and IsDemo, so these must
                        // already be set by InitAfterAttach for the limit to match the account.
                        int maxDepth = ConfigurationLoader.Instance.GetMaxMarketDepth(MetaCompany.ToString(), ConnType, IsDemo);
                        if (value > maxDepth)
                        {
                            _marketDepth = maxDepth;
                        }
                        else
                        {
                            _marketDepth = value;
                        }
                    }

                    // The list is emptied before the rebuild, so every row is recreated for the
                    // new depth instead of being reused.
                    lock (_objDepthOfMarketLocker)
                    {
                        _lstDepthOfMarket.Clear();
                    }

                    if (MarketDepthChanged != null)
                    {
                        MarketDepthChanged(_marketDepth);
                    }

                    SetDepthOfMarket(false);

                    // There is no resubscription when the old depth was 0, so the first assignment
                    // after construction does not ask to move from depth 0.
                    if (Level2Visible && oldDepth > 0)
                    {
                        CallNeedToChangeSubscriptionDepth(oldDepth, _marketDepth);
                    }
                }
            }
        }

        /// <summary>
        /// The lock covers only the read of the reference. A caller that enumerates the list while
        /// ticks arrive has to lock _objDepthOfMarketLocker itself.
        /// </summary>
        public List<DepthOfMarketItem> LstDepthOfMarket
        {
            get
            {
                lock (_objDepthOfMarketLocker)
                {
                    return _lstDepthOfMarket;
                }
            }
        }

        /// <summary>
        /// The connection flag is updated before the equality check. Every change in connectivity
        /// asks IsControlEnabled for true, which can still resolve to false while a message box is
        /// open.
        /// </summary>
        internal TrafficLightEnum TrafficLightVal
        {
            get { return _trafficLightVal; }
            set
            {
                bool fdkConnected = (value != TrafficLightEnum.Red);
                if (_isFdkConnected != fdkConnected)
                {
                    _isFdkConnected = fdkConnected;
                    IsControlEnabled = true;
                }


                if (_trafficLightVal != value)
                {
                    _trafficLightVal = value;

                    // Turning Red clears both swap rates, so SwapBuy and SwapSell show "-" until
                    // SwapCurrencyRateChanged supplies new ones.
                    if (_trafficLightVal == TrafficLightEnum.Red)
                    {
                        ResetSwapRates();
                    }

                    if (TrafficLightChanged != null)
                    {
                        TrafficLightChanged();
                    }
                }
            }
        }

        /// <summary>
        /// is used for switch controls visibility selectively (when L2 became unsupported, or became supported)
        /// </summary>
        internal bool L2Required
        {
            get { return _l2Required; }
            set
            {
                // Storing is suppressed while dependent properties are reapplied, so switching L2
                // mode does not write per-symbol settings halfway through.
                EnableStoreSettingsBySymbAndTimeframe = false;
                _l2Required = value;
                // The two self-assignments rerun the setters under the new mode. Panel index 1
                // becomes 0, index 2 becomes 3, and VWAP is forced off.
                if (!_l2Required)
                {
                    // disable panel tweaks
                    PanelVisibilitySelectedIndex = PanelVisibilitySelectedIndex;
                    IsVWAP = IsVWAP;
                }

                if (L2RequiredChanged != null)
                {
                    L2RequiredChanged();
                }

                EnableStoreSettingsBySymbAndTimeframe = true;
            }
        }

        /// <summary>
        /// This is set only in InitAfterAttach. Its ToString result is the company key used for
        /// every configuration lookup.
        /// </summary>
        internal Companies MetaCompany { get; private set; }
        internal bool IsDemo { get; set; }

        /// <summary>
        /// Example: a bid of 1.23456 in F5 gives 7 characters, and 12345.678 in F3 gives 9.
        /// Anything shorter is raised to 7, and the event fires only on a real change.
        /// </summary>
        internal int PriceLength
        {
            get { return _priceLength; }
            set
            {
                int newValue = (value < 7) ? 7 : value;
                if (_priceLength != newValue)
                {
                    _priceLength = newValue;

                    if (PriceLengthChanged != null)
                    {
                        PriceLengthChanged();
                    }
                }
            }
        }

        internal bool IsWideSpread
        {
            get { return _isWideSpread; }
            set
            {
                if (_isWideSpread != value)
                {
                    _isWideSpread = value;

                    if (SpreadLengthChanged != null)
                    {
                        SpreadLengthChanged();
                    }
                }
            }
        }

        internal string NameAndVersion
        {
            // _version is set by ReadCurrentVersion in the constructor, so only Major and Minor
            // appear here.
            get { return String.Format("OCTL2  v.{0}.{1}", _version.Major, _version.Minor); }
        }

        internal string BuildVersion
        {
            // FdkVersion is not set anywhere in this class. While it is null, String.Format shows
            // an empty string in its place.
            get { return String.Format("(build {0}, FDK {1})", _version.Build, FdkVersion); }
        }

        /// <summary>
        /// Example: setting 20 leaves the value at 100 but still raises TransparencyChanged(100).
        /// Setting the current value returns before any event.
        /// </summary>
        internal int Transparency
        {
            get { return _transparency; }
            set
            {
                if (_transparency == value)
                {
                    return;
                }

                if (value >= 30 && value <= 100)
                {
                    _transparency = value;
                }

                if (TransparencyChanged != null)
                {
                    TransparencyChanged(_transparency);
                }
            }
        }

        /// <summary>
        /// There is no range check here. Any decimal that differs from the current value is stored
        /// and announced.
        /// </summary>
        internal decimal MainFormScale
        {
            get { return _mainFormScale; }
            set
            {
                if (_mainFormScale != value)
                {
                    _mainFormScale = value;

                    if (MainFormScaleChanged != null)
                    {
                        MainFormScaleChanged();
                    }
                }
            }
        }

        internal ConnectionType ConnType { get; private set; }

        /// <summary>
        /// These six properties expose the copies made by CopyConnectionSettingsFromConfiguration.
        /// A copy is null where the loader had no entry.
        /// </summary>
        internal ConnectionSettingsExt ConnectionEcnDemo
        {
            get { return _connectionEcnDemo; }
            set { _connectionEcnDemo = value; }
        }
        internal ConnectionSettingsExt ConnectionEcnLive
        {
            get { return _connectionEcnLive; }
            set { _connectionEcnLive = value; }
        }
        internal ConnectionSettingsExt ConnectionStpDemo
        {
            get { return _connectionStpDemo; }
            set { _connectionStpDemo = value; }
        }
        internal ConnectionSettingsExt ConnectionStpLive
        {
            get { return _connectionStpLive; }
            set { _connectionStpLive = value; }
        }
        internal ConnectionSettingsExt ConnectionCryptoDemo
        {
            get { return _connectionCryptoDemo; }
            set { _connectionCryptoDemo = value; }
        }
        internal ConnectionSettingsExt ConnectionCryptoLive
        {
            get { return _connectionCryptoLive; }
            set { _connectionCryptoLive = value; }
        }

        private ConnectionSettingsExt _connectionEcnDemo;
        private ConnectionSettingsExt _connectionEcnLive;
        private ConnectionSettingsExt _connectionStpDemo;
        private ConnectionSettingsExt _connectionStpLive;
        private ConnectionSettingsExt _connectionCryptoDemo;
        private ConnectionSettingsExt _connectionCryptoLive;
        /// <summary>
        /// This is the working copy of the plugin defaults edited in the settings window.
        /// OnOkPluginSettingsWnd and OnApplySettingsToAll apply it, and OnResetSettings tab 0
        /// resets it.
        /// </summary>
        internal PluginSettings _defaultPluginSettingsDM;

        /// <summary>
        /// The order matters: the loader must load before its defaults are cloned and its
        /// connection settings copied. Both steps use MetaCompany, which holds its default until
        /// InitAfterAttach runs.
        /// </summary>
        internal void ReadPluginSettingsFromFile()
        {
            ConfigurationLoader.Load();
            _defaultPluginSettingsDM = (PluginSettings)ConfigurationLoader.Instance.DefaultPluginSettings.Clone();
            CopyConnectionSettingsFromConfiguration();
        }

        /// <summary>
        /// This makes one lookup for each connection type and demo/live pair, six in total. Each
        /// non-null result is cloned, and a missing entry stays null.
        /// </summary>
        internal void CopyConnectionSettingsFromConfiguration()
        {
            ConnectionSettingsExt connSettingsExt = ConfigurationLoader.Instance.GetConnectionSettings(MetaCompany.ToString(), ConnectionType.ECN, true);
            _connectionEcnDemo = connSettingsExt == null ? null : (ConnectionSettingsExt)connSettingsExt.Clone();

            connSettingsExt = ConfigurationLoader.Instance.GetConnectionSettings(MetaCompany.ToString(), ConnectionType.ECN, false);
            _connectionEcnLive = connSettingsExt == null ? null : (ConnectionSettingsExt)connSettingsExt.Clone();

            connSettingsExt = ConfigurationLoader.Instance.GetConnectionSettings(MetaCompany.ToString(), ConnectionType.STP, true);
            _connectionStpDemo = connSettingsExt == null ? null : (ConnectionSettingsExt)connSettingsExt.Clone();

            connSettingsExt = ConfigurationLoader.Instance.GetConnectionSettings(MetaCompany.ToString(), ConnectionType.STP, false);
            _connectionStpLive = connSettingsExt == null ? null : (ConnectionSettingsExt)connSettingsExt.Clone();

            connSettingsExt = ConfigurationLoader.Instance.GetConnectionSettings(MetaCompany.ToString(), ConnectionType.CRYPTO, true);
            _connectionCryptoDemo = connSettingsExt == null ? null : (ConnectionSettingsExt)connSettingsExt.Clone();

            connSettingsExt = ConfigurationLoader.Instance.GetConnectionSettings(MetaCompany.ToString(), ConnectionType.CRYPTO, false);
            _connectionCryptoLive = connSettingsExt == null ? null : (ConnectionSettingsExt)connSettingsExt.Clone();
        }

        /// <summary>
        /// The ECN, STP or CRYPTO copy is picked by ConnType, then the demo or live one by IsDemo.
        /// Any other type yields null, which OnOkPluginSettingsWnd treats as nothing to apply.
        /// </summary>
        private ConnectionSettingsExt GetCurrentConnectionSettings()
        {
            switch (ConnType)
            {
                case ConnectionType.ECN: return IsDemo ? _connectionEcnDemo : _connectionEcnLive;
                case ConnectionType.STP: return IsDemo ? _connectionStpDemo : _connectionStpLive;
                case ConnectionType.CRYPTO: return IsDemo ? _connectionCryptoDemo : _connectionCryptoLive;
                default: return null; // Can't be, but OK
            }
        }

        /// <summary>
        /// Each read builds a new snapshot. The decimal fields Volume, StopLoss and TakeProfit are
        /// converted to double.
        /// </summary>
        internal PluginSettings CurrentPluginSettings
        {
            get
            {
                return new PluginSettings
                       {
                           Volume = (double)Volume,
                           ArVolume = _Volumes.ToSortedArray(),
                           IsLevel2Visible = Level2Visible,
                           IsPendingOrdersVisible = PendingVisible,
                           IsConfirmUserAction = _confirmUserAction,
                           IsVwapOn = IsVWAP,
                           IsVolumeInMio = IsDepthOfMarketInMio,

                           StopLoss = (double)_pendingSlValue,
                           TakeProfit = (double)_pendingTpValue,

                           Transparency = Transparency,
                           MainFormScale = MainFormScale,

                           IsDocked = IsDocked,
                           IsAlwaysOnTop = IsAlwaysOnTop,
                           IsShowErrorMessage = IsShowErrorMessage,
                           IsWriteFIXLogs = IsWriteFIXLogs,
                           IsMarginVisible = MarginVisible,
                           Level2ControlHeight = Level2ControlHeight
                       };
            }
        }

        /// <summary>
        /// A null argument is ignored. The preset list and the Level 2 height are replaced only
        /// when their flags are set; otherwise they keep their current values.
        /// </summary>
        internal void ApplyPluginSettings(PluginSettings ps, bool isApplyVolumes = false, bool isApplyL2Height = false)
        {
            if (ps == null)
            {
                return;
            }

            // Storing is off while each setter below runs, so the block produces one
            // StoreUI_Settings call at the end instead of one per property.
            EnableStoreSettingsBySymbAndTimeframe = false;

            // Volume is applied before the panel and VWAP flags, and its setter recomputes the
            // VWAP prices for the new amount.
            Volume = (decimal)ps.Volume;
            if (isApplyVolumes)
            {
                _Volumes.InitFromArray(ps.ArVolume);
            }

            // This goes through PanelVisibilitySelectedIndex, so the L2-off mapping and the Level
            // 2 subscription changes still apply.
            SetPanelsVisibilityBy2Flags(ps.IsLevel2Visible, ps.IsPendingOrdersVisible);
            _confirmUserAction = ps.IsConfirmUserAction;
            IsVWAP = ps.IsVwapOn;
            IsDepthOfMarketInMio = ps.IsVolumeInMio;

            _pendingSlValue = (decimal)ps.StopLoss;
            _pendingTpValue = (decimal)ps.TakeProfit;

            Transparency = ps.Transparency;
            MainFormScale = ps.MainFormScale;

            // Missing nullable values fall back to these defaults: not always on top, show errors,
            // no FIX logs, and margin visible.
            IsAlwaysOnTop = ps.IsAlwaysOnTop ?? false;
            IsShowErrorMessage = ps.IsShowErrorMessage ?? true;
            IsWriteFIXLogs = ps.IsWriteFIXLogs ?? false;
            MarginVisible = ps.IsMarginVisible ?? true;

            if (isApplyL2Height)
            {
                Level2ControlHeight = ps.Level2ControlHeight;
            }

            if (NeedsToUpdatePluginSettingsOfView != null)
            {
                NeedsToUpdatePluginSettingsOfView();
            }

            // Storing is switched back on before the single store call, otherwise that call would
            // be suppressed.
            EnableStoreSettingsBySymbAndTimeframe = true;
            StoreUI_Settings();
        }

        // --- properties for GUI ---

        internal bool IsControlEnabled
        {
            get { return _isControlEnabled; }
            set
            {
                // A request for true is refused while neither the meta feed nor the FDK link is
                // up, or while a message box is shown. ControlEnabledChanged fires only when the
                // stored value actually changes.
                bool isCtrlEnabled;
                if ((!_isMetaFirstTickCome && !_isFdkConnected) || _isMsgBoxVisible)
                {
                    isCtrlEnabled = false;
                }
                else
                {
                    isCtrlEnabled = value;
                }

                if (_isControlEnabled != isCtrlEnabled)
                {
                    _isControlEnabled = isCtrlEnabled;
                    if (ControlEnabledChanged != null)
                    {
                        ControlEnabledChanged();
                    }
                }
            }
        }

        /// <summary>
        /// The view reads these flags to decide which parts of the message box to show.
        /// </summary>
        internal bool IsMsgBox_MessageVisible { get; set; }
        internal bool IsMsgBox_OkCancelBtnVisible { get; set; }
        internal bool IsMsgBox_CloseBtnVisible { get; set; }

        /// <summary>
        /// These write-only helpers switch a group of flags together. A confirmation shows the
        /// message with OK and Cancel, the new-version box shows its text with Close, and an error
        /// shows the message with Close.
        /// </summary>
        private bool IsConfirmMsgVisible
        {
            set
            {
                IsMsgBoxVisible = value;
                IsMsgBox_MessageVisible = value;
                IsMsgBox_OkCancelBtnVisible = value;
            }
        }

        private bool IsNewVersionMsgVisible
        {
            set
            {
                IsMsgBoxVisible = value;
                IsMsgBox_NewVerMsgVisible = value;
                IsMsgBox_CloseBtnVisible = value;
            }
        }

        private bool IsErrMsgVisible
        {
            set
            {
                IsMsgBoxVisible = value;
                IsMsgBox_MessageVisible = value;
                IsMsgBox_CloseBtnVisible = value;
            }
        }

        /// <summary>
        /// Showing the box disables the controls. Hiding it requests enabled controls and clears
        /// every sub-flag and the message, which is why OnOperationConfirmed reads the message
        /// before hiding the box.
        /// </summary>
        internal bool IsMsgBoxVisible
        {
            get { return _isMsgBoxVisible; }
            set
            {
                _isMsgBoxVisible = value;

                IsControlEnabled = !_isMsgBoxVisible;

                if (!value)
                {
                    IsMsgBox_MessageVisible = false;
                    IsMsgBox_OkCancelBtnVisible = false;
                    IsMsgBox_NewVerMsgVisible = false;
                    IsMsgBox_CloseBtnVisible = false;

                    MsgBoxMessage = String.Empty;
                }
            }
        }

        internal string MsgBoxMessage { get; set; }

        /// <summary>
        /// This is read-only here. The only way to change it is panel index 4 in
        /// PanelVisibilitySelectedIndex, which toggles it.
        /// </summary>
        internal bool ConfirmUserAction
        {
            get { return _confirmUserAction; }
        }

        public OneClickTrader Trader
        {
            get { return _trader; }
            set { _trader = value; }
        }

        /// <summary>
        /// The bid and ask sums cover only the rows built by the last SetDepthOfMarket call.
        /// </summary>
        internal string BidVolumeSum
        {
            get { return VolumeSumToString(_bidVolumeSum); }
        }

        internal string AskVolumeSum
        {
            get { return VolumeSumToString(_askVolumeSum); }
        }

        /// <summary>
        /// In Mio mode: 150,000,000 gives "150M", 25,000,000 gives "25.0M", 2,500,000 gives "2.50M"
        /// and 12,345 gives "12K". Values under 1000 go to SpecialCutVolume. Otherwise the sum is
        /// shown in lots using _lotSize. InvariantCulture keeps the decimal point as '.'.
        /// </summary>
        private string VolumeSumToString(double volumeSum)
        {
            if (IsDepthOfMarketInMio)
            {
                StringBuilder volumeStr = new StringBuilder();
                if (volumeSum >= 100000000.0) // >= 100M
                {
                    volumeStr.Append((volumeSum / 1000000).ToString(VolFormat, CultureInfo.InvariantCulture));
                    volumeStr.Append("M");
                }
                else if (volumeSum >= 10000000.0)  // >= 10M
                {
                    volumeStr.Append((volumeSum / 1000000).ToString(VolMioMoreThan10Format, CultureInfo.InvariantCulture));
                    volumeStr.Append("M");
                }
                else if (volumeSum >= 1000000.0) // >= 1M
                {
                    volumeStr.Append((volumeSum / 1000000).ToString(VolMioLess10Format, CultureInfo.InvariantCulture));
                    volumeStr.Append("M");
                }
                else if (volumeSum >= 1000.0)
                {
                    volumeStr.Append((volumeSum / 1000).ToString(VolFormat, CultureInfo.InvariantCulture));
                    volumeStr.Append("K");
                }
                else
                {
                    volumeStr.Append(DepthOfMarketItem.SpecialCutVolume(volumeSum));
                }

                return volumeStr.ToString();
            }
            else
            {
                return DepthOfMarketItem.VolumeInLotsToStr(volumeSum, _lotSize);
            }
        }

        // risk management

        internal decimal PendingTpValue
        {
            get { return _pendingTpValue; }
            set
            {
                _pendingTpValue = value;
                StoreUI_Settings();
            }
        }

        internal decimal PendingSlValue
        {
            get { return _pendingSlValue; }
            set
            {
                _pendingSlValue = value;
                StoreUI_Settings();
            }
        }

        internal string PriceFormat
        {
            get { return _priceFormat; }
        }

        /// <summary>
        /// There is no range check here. RunCS converts the value with Convert.ToInt32, which
        /// rounds to the nearest integer with ties to even, so 50.5 becomes 50.
        /// </summary>
        internal decimal CsPercentage
        {
            get { return _csPercentage; }
            set { _csPercentage = value; }
        }

        // For BlackSkin only Depth of market, Pending orders combination...
        internal int PanelVisibilitySelectedIndex
        {
            get { return _panelVisibilitySelectedIndex; }
            set
            {
                int toCheck = value;
                if (!_l2Required)
                {
                    if (value == 1)
                    {
                        toCheck = 0; // DepOfMarket only
                    }
                    else if (value == 2)
                    {
                        toCheck = 3; // Pending orders only
                    }
                }

                // Setting Level2Visible can raise NeedToChangeSubscriptionDepth, so choosing a
                // panel here can change the market data subscription.
                switch (toCheck)
                {
                    case 0:
                        Level2Visible = false;
                        PendingVisible = false;
                        _panelVisibilitySelectedIndex = toCheck;
                        break;
                    case 1:
                        Level2Visible = true;
                        PendingVisible = false;
                        _panelVisibilitySelectedIndex = toCheck;
                        break;
                    case 2:
                        Level2Visible = true;
                        PendingVisible = true;
                        _panelVisibilitySelectedIndex = toCheck;
                        break;
                    case 3:
                        Level2Visible = false;
                        PendingVisible = true;
                        _panelVisibilitySelectedIndex = toCheck;
                        break;
                    case 4: // Сonfirm user action
                        _confirmUserAction = !_confirmUserAction;
                        break;
                }

                // This also runs for index 4 and for unknown indexes.
                StoreUI_Settings();
            }
        }

        /// <summary>
        /// Nothing is raised unless there is a subscriber and the bulk-update flag allows it.
        /// </summary>
        private void StoreUI_Settings()
        {
            if (NeedToStoreSettingsBySymbAndTimeframe != null && EnableStoreSettingsBySymbAndTimeframe)
            {
                NeedToStoreSettingsBySymbAndTimeframe();
            }
        }

        /// <summary>
        /// The two flags map to an index as follows: (true, true) gives 2, (true, false) gives 1,
        /// (false, true) gives 3 and (false, false) gives 0. The setter may then change this under
        /// the L2-off mapping.
        /// </summary>
        private void SetPanelsVisibilityBy2Flags(bool level2Visible, bool pendingVisible)
        {
            if (level2Visible)
            {
                PanelVisibilitySelectedIndex = pendingVisible ? 2 : 1;
            }
            else
            {
                PanelVisibilitySelectedIndex = pendingVisible ? 3 : 0;
            }
        }

        /// <summary>
        /// Depth Of Market Visible
        /// </summary>
        internal bool Level2Visible
        {
            // Showing Level 2 asks to move from depth 1 to MarketDepth, and hiding it asks to move
            // back to 1. Nothing is requested while MarketDepth is 0, and the ladder list itself
            // is left alone.
            get { return _level2Visible; }
            set
            {
                if (_level2Visible != value)
                {
                    _level2Visible = value;
                    if (MarketDepth > 0)
                    {
                        if (Level2Visible)
                        {
                            CallNeedToChangeSubscriptionDepth(1, MarketDepth);
                        }
                        else
                        {
                            CallNeedToChangeSubscriptionDepth(MarketDepth, 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both a subscriber and IsChangeSubscriptionDepthAllowed are required; otherwise the
        /// request is dropped.
        /// </summary>
        private void CallNeedToChangeSubscriptionDepth(int oldDepth, int newDepth)
        {
            if (NeedToChangeSubscriptionDepth != null && IsChangeSubscriptionDepthAllowed)
            {
                NeedToChangeSubscriptionDepth(oldDepth, newDepth);
            }
        }

        internal bool PendingVisible { get; set; }

        internal bool MarginVisible { get; set; }

        /// <summary>
        /// Null means no height has been recorded. ApplyPluginSettings copies this value only when
        /// isApplyL2Height is set.
        /// </summary>
        internal double? Level2ControlHeight { get; set; }

        /// <summary>
        /// The view calls this after a resize, and the new height is stored immediately, subject to
        /// the bulk-update flag.
        /// </summary>
        internal void Level2ControlHeightChanged(double newSize)
        {
            Level2ControlHeight = newSize;
            StoreUI_Settings();
        }

        internal decimal[] ArVolume
        {
            get { return _Volumes.ToSortedArray(); }
        }

        internal bool IsBuyVwapOverload
        {
            get { return _isBuyVwapOverload; }
        }

        internal bool IsSellVwapOverload
        {
            get { return _isSellVwapOverload; }
        }

        /// <summary>
        /// Example: with a stored 1.1000, an input of 1.1002 gives 1 and 1.0998 gives -1. An equal
        /// input, or any input while the stored value is still 0, gives 0. The new value is stored
        /// in every case.
        /// </summary>
        private static void SetSimpleBestAskBid(ref PriceToStr price, ref int isGrowing, double inputVal)
        {
            if (price.OriginalVal == 0 || price.OriginalVal == inputVal)
            {
                isGrowing = 0;
            }
            else if (inputVal > price.OriginalVal)
            {
                isGrowing = 1;
            }
            else
            {
                isGrowing = -1;
            }

            price.OriginalVal = inputVal;
        }

        /// <summary>
        /// Bid and Ask return the VWAP for the current Volume when IsVWAP is on, and the best price
        /// otherwise.
        /// </summary>
        internal PriceToStr Bid
        {
            get { return IsVWAP ? _vwapBid : _simpleBestBid; }
        }

        internal PriceToStr Ask
        {
            get { return IsVWAP ? _vwapAsk : _simpleBestAsk; }
        }

        /// <summary>
        /// Reading this also sets IsWideSpread, which can raise SpreadLengthChanged. Example with 5
        /// digits: 1.10020 - 1.10000 = 0.0002, times 10^4 gives "2.0". For GOLD at 2 digits,
        /// _spreadDigits is 3, so 1800.50 - 1800.20 gives 0.30 × 100, shown as "30.0".
        /// </summary>
        internal string Mt4Spread
        {
            get
            {
                double spread = (Ask.OriginalVal - Bid.OriginalVal)*Math.Pow(10, _spreadDigits - 1);

                IsWideSpread = spread >= 100.00;

                string format = (spread >= 1000.00) ? spreadFormat0 : spreadFormat1;
                string ret = spread.ToString(format, CultureInfo.InvariantCulture);
                return ret;
            }
        }

        internal string High
        {
            get { return _high.ToString(_priceFormat, CultureInfo.InvariantCulture); }
        }

        internal string Low
        {
            get { return _low.ToString(_priceFormat, CultureInfo.InvariantCulture); }
        }

        internal string BuyPos
        {
            get { return GetPositionInStr(_buyPos); }
        }

        internal string SellPos
        {
            get { return GetPositionInStr(_sellPos); }
        }

        /// <summary>
        /// Positions are stored already multiplied by lot size. In Mio mode, values above 10000 use
        /// N0 with group separators, so 250000 gives "250,000". Smaller values go to
        /// SpecialCutVolume. Outside Mio mode the value is converted back to lots.
        /// </summary>
        private string GetPositionInStr(double pos)
        {
            if (IsDepthOfMarketInMio)
            {
                if (pos > 10000.00)
                {
                    return pos.ToString(positionMioFormat, CultureInfo.InvariantCulture);
                }
                else
                {
                    return DepthOfMarketItem.SpecialCutVolume(pos);
                }
            }
            else
            {
                return DepthOfMarketItem.VolumeInLotsToStr(pos, _lotSize);
            }
        }

        internal string BuyAvg
        {
            get
            {
                // With no open buy position the average price is meaningless, so a dash is shown.
                if (_buyPos == 0.0)
                {
                    return "-";
                }

                return _buyAvg.ToString(_priceFormat, CultureInfo.InvariantCulture);
            }
        }

        internal string SellAvg
        {
            get
            {
                if (_sellPos == 0.0)
                {
                    return "-";
                }

                return _sellAvg.ToString(_priceFormat, CultureInfo.InvariantCulture);
            }
        }

        internal string Pl
        {
            get
            {
                return _PL.ToString(plFormat, CultureInfo.InvariantCulture);
            }
        }

        internal string SwapBuy
        {
            get
            {
                return SwapToString(_swapBuy, _buyPos, _swapBuyRate);
            }
        }

        internal string SwapSell
        {
            get
            {
                return SwapToString(_swapSell, _sellPos, _swapSellRate);
            }
        }

        /// <summary>
        /// Rates of 0 or NaN show "-". Otherwise the result is swp × pos × rate × TickSize, rounded
        /// to 2 places. Example: 0.5 × 100000 × 1 × 0.00001 gives "0.50".
        /// </summary>
        private string SwapToString(double swp, double pos, double swapRate)
        {
            if (_lotSize == 0.0)
            {
                // This branch formats with the current culture, unlike the invariant-culture
                // result below.
                return (0).ToString(swapFormat);
            }

            if (swapRate == 0.0
                || Double.IsNaN(swapRate))
            {
                return "-";
            }

            Double swap = swp * pos * swapRate * TickSize;

            return Math.Round(swap, 2).ToString(swapFormat, CultureInfo.InvariantCulture);
        }

        internal string Mrgn
        {
            get
            {
                return _mrgn.ToString(swapFormat, CultureInfo.InvariantCulture);
            }
        }

        internal string MrgnLvl
        {
            get
            {
                // Example: a level of 1234.5 gives "1,234.50%".
                return String.Format("{0}%", _mrgnLvl.ToString(mrgnLvlFormat, CultureInfo.InvariantCulture));
            }
        }
        /// <summary>
        /// A lot size of 0 is replaced by 1, so later multiplications by lot size never zero out
        /// volumes. Negative values are stored as given.
        /// </summary>
        internal double LotSize
        {
            get { return _lotSize; }
            set
            {
                if (value == 0.0)
                {
                    _lotSize = 1.0;
                }
                else
                {
                    _lotSize = value;
                }
            }
        }
        /// <summary>
        /// This is copied from the trader in InitAfterAttach and is read only by SwapToString.
        /// </summary>
        private double TickSize { get; set; }
        /// <summary>
        /// The new price format is pushed into all four price objects. This relies on SymbolShort
        /// being set first, which InitAfterAttach does, because the GOLD check reads it.
        /// </summary>
        internal int Digits
        {
            get { return _digits; }
            set
            {
                _digits = value;

                _priceFormat = "F" + value;

                _vwapBid._priceFormat = _priceFormat;
                _vwapAsk._priceFormat = _priceFormat;
                _simpleBestBid._priceFormat = _priceFormat;
                _simpleBestAsk._priceFormat = _priceFormat;

                // Gold with Digits == 2 special case!!!
                if (SymbolShort == "GOLD" && value < 3)
                {
                    _spreadDigits = 3;
                }
                else
                {
                    // _spreadDigits feeds Mt4Spread's scale factor 10^(_spreadDigits-1).
                    _spreadDigits = value;
                }
            }
        }

        internal string SymbolLong { get; set; }
        private string SymbolShort { get; set; }
        internal string SymbolPlusPostfix { get; set; }
        internal string SymbolPostfix { get; set; }
        internal int TimeFrame { get; set; }

        internal string AccountServer { get; set; }

        /// <summary>
        /// With 5 digits the increment is 0.00001. An input of ±0.00001 is replaced by the current
        /// best bid, -0.5 becomes 0, and 0 or 1.2 are stored as given.
        /// </summary>
        internal decimal PendingPrice
        {
            get { return _pendingPrice; }
            set
            {
                if ((value > 0 && value <= PendingPriceIncrement)
                    || (value < 0 && value >= -PendingPriceIncrement))
                {
                    _pendingPrice = (decimal)_simpleBestBid.OriginalVal;
                }
                else if (value < 0)
                {
                    _pendingPrice = 0;
                }
                else
                {
                    _pendingPrice = value;
                }
            }
        }

        /// <summary>
        /// Example: 3 digits gives 0.001, the smallest price step at that precision.
        /// </summary>
        internal decimal PendingPriceIncrement
        {
            get
            {
                return (decimal)Math.Pow(10, -Digits);
            }
        }

        internal bool IsVWAP
        {
            get { return _isVWAP; }
            set
            {
                // VWAP can only be on while L2 is required, since it needs the ladder that only
                // TraderOnTick supplies.
                _isVWAP = !_l2Required ? false : value;

                StoreUI_Settings();
            }
        }

        internal bool IsPendingOrderBuy { get; set; }

        /// <summary>
        /// SetDepthOfMarket keeps rows whose prices and volumes are unchanged, and the Mio flag is
        /// passed only when a row is created. Clearing the list first forces every row to be
        /// rebuilt with the new flag.
        /// </summary>
        internal bool IsDepthOfMarketInMio
        {
            get { return _isDepthOfMarketInMio; }
            set
            {
                _isDepthOfMarketInMio = value;
                SetDepthOfMarket(true);

                StoreUI_Settings();
            }
        }

        internal bool IsDocked
        {
            get { return _isDocked; }
            set
            {
                if (_isDocked != value)
                {
                    _isDocked = value;

                    if (DockChanged != null)
                    {
                        DockChanged(_isDocked);
                    }

                    StoreUI_Settings();
                }
            }
        }

        internal bool IsAlwaysOnTop
        {
            get { return _isAlwaysOnTop; }
            set
            {
                if (_isAlwaysOnTop != value)
                {
                    _isAlwaysOnTop = value;

                    if (AlwaysOnTopChanged != null)
                    {
                        AlwaysOnTopChanged(_isAlwaysOnTop);
                    }

                    StoreUI_Settings();
                }
            }
        }

        internal bool IsShowErrorMessage
        {
            get { return _isShowErrorMessage; }
            set
            {
                if (_isShowErrorMessage != value)
                {
                    _isShowErrorMessage = value;
                    StoreUI_Settings();
                }
            }
        }

        internal bool IsWriteFIXLogs
        {
            get { return _isWriteFIXLogs; }
            set
            {
                if (_isWriteFIXLogs != value)
                {
                    _isWriteFIXLogs = value;
                    StoreUI_Settings();
                }
            }
        }

        /// <summary>
        /// A change caches the invariant string for VolumeStr and recomputes both VWAP prices
        /// before storing. It does not add the value to the presets; StoreVolume does that.
        /// </summary>
        internal decimal Volume
        {
            get { return _volume; }
            set
            {
                if (_volume != value)
                {
                    _volume = value;
                    _volumeStr = _volume.ToString(CultureInfo.InvariantCulture);

                    // refresh vwap values
                    CalculateVWAP();
                    
                    StoreUI_Settings();
                }
            }
        }

        /// <summary>
        /// Order buttons call this before any confirmation, so the volume joins the presets even if
        /// the user then cancels.
        /// </summary>
        private void StoreVolume()
        {
            _Volumes.Add(_volume, true);
            StoreUI_Settings();

            if (NeedsToUpdatePluginSettingsOfView != null)
            {
                NeedsToUpdatePluginSettingsOfView();
            }
        }

        internal string VolumeStr
        {
            get { return _volumeStr; }
            set
            {
                decimal value2;
                string outpValueStr;
                // Only the parsed decimal is used. _volumeStr is rebuilt by the Volume setter, and
                // if the parsed value equals the current volume, the old string is kept.
                VolumeRule.GetDecimalByStryng(value, out value2, out outpValueStr);
                Volume = value2;
            }
        }

        private decimal VolumeInLots
        {
            // Example: a volume of 0.5 with a lot size of 100000 gives 50000. This is the unit
            // that CalculateVWAPByArr compares with ladder volumes.
            get { return _volume * (decimal)_lotSize; }
        }

        internal void CleareResources()
        {
        }

        /// <summary>
        /// Handle when OT get new data from server - L2
        /// </summary>
        internal void TraderOnTick(TickEventArgs tickEventArgs)
        {
            // Ticks are ignored without L2. In that mode best prices come from
            // TraderOnMetaSymbolInfo instead.
            if (!_l2Required)
            {
                return;
            }

            // Array.Clone gives the model its own arrays, so the ladder read later is not the
            // array object held by the tick.
            _Bids = (QuoteEntry[])tickEventArgs.Tick.Bids.Clone();
            _Asks = (QuoteEntry[])tickEventArgs.Tick.Asks.Clone();

            // The steps run in order: ladder, best prices, then price length, which reads the new
            // bid. VWAP is recomputed from the new arrays before the light turns Green and
            // listeners are notified.
            SetDepthOfMarket(false);

            SetBestAskBid(tickEventArgs.Tick.Bid, tickEventArgs.Tick.Ask);
            CalcPriceLength();

            CalculateVWAP();

            TrafficLightVal = TrafficLightEnum.Green;

            UpdateModel();
        }

        private void CalcPriceLength()
        {
            // The length of the formatted bid drives column width through PriceLengthChanged. The
            // PriceLength setter keeps it at 7 or more.
            PriceLength = _simpleBestBid.OriginalVal.ToString(_priceFormat, CultureInfo.InvariantCulture).Length;
        }

        /// <summary>
        /// Handle when OT get new data from server - non L2
        /// </summary>
        internal void TraderOnMetaSymbolInfo(MetaSymbolInfoEventArgs e)
        {
            // Best prices are taken from here only when no L2 ladder feeds them.
            if (!_l2Required)
            {
                SetBestAskBid(e.Bid, e.Ask);
            }

            _low = e.Low;
            _high = e.High;

            // Positions arrive in lots and are stored in units. Example: 0.3 lots × 100000 gives
            // 30000.
            _buyPos = e.BuyPos * _lotSize;
            _sellPos = e.SellPos * _lotSize;

            // Averages are rounded to the symbol's digits so they compare and print consistently
            // with quotes.
            _buyAvg = Math.Round(e.BuyAvg, _digits);
            _sellAvg = Math.Round(e.SellAvg, _digits);

            _PL = e.PL;

            _swapBuy = e.SwapBuy;
            _swapSell = e.SwapSell;

            // In L2 mode the margin comes from MarginChanged and only the level is recomputed from
            // the event's equity. Otherwise both margin and level are taken from this event.
            if (L2Required)
            {
                _mrgnLvl = MarginCalc.CalcMarginLevel(_mrgn, e.Equity);
            }
            else
            {
                _mrgn = e.Mrgn;
                _mrgnLvl = e.MrgnLvl;
            }

            // This runs once at most, enabling the controls on the first symbol info after the
            // server is allowed.
            if (!_isMetaFirstTickCome && IsServerAllowed)
            {
                _isMetaFirstTickCome = true;
                IsControlEnabled = true;
            }
            UpdateModel();
        }

        /// <summary>
        /// The order matters. SymbolShort must precede Digits for the GOLD spread case, and
        /// L2Required must precede MarginChanged, which ignores data when L2 is not required.
        /// LotSize goes through its setter, so 0 becomes 1.
        /// </summary>
        internal void InitAfterAttach(OneClickTrader trader)
        {
            Trader = trader;
            MetaCompany = trader.MetaCompany;
            IsServerAllowed = trader.IsServerAllowed;
            IsDemo = trader.IsDemo;
            ConnType = trader.ConnType;
            LotSize = trader.LotSize;
            TickSize = trader.TickSize;

            SymbolLong = trader.FullSymbolName;
            SymbolShort = trader.Symbol;
            SymbolPlusPostfix = trader.SymbolPlusPostfix;
            SymbolPostfix = trader.SymbolPostfix;

            Digits = trader.Digits;
            TimeFrame = trader.TimeFrame;

            AccountServer = trader.AccountServer;

            L2Required = trader.L2Required;

            MarginChanged(new MarginInfoEventArgs(trader.Margin, trader.MrgnLevel));
        }

        internal void MarginChanged(MarginInfoEventArgs e)
        {
            // Without L2, margin figures come from TraderOnMetaSymbolInfo, so this event is
            // ignored.
            if (L2Required)
            {
                _mrgn = e.Margin;
                _mrgnLvl = e.MrgnLevel;
                UpdateMargin();
            }
        }

        internal void SwapCurrencyRateChanged(SwapCurrencyRateEventArgs e)
        {
            // ModelUpdated is raised only when either rate actually changes.
            if (_swapBuyRate != e.BuyRate || _swapSellRate != e.SelltRate)
            {
                _swapBuyRate = e.BuyRate;
                _swapSellRate = e.SelltRate;
                if (ModelUpdated != null)
                {
                    ModelUpdated();
                }
            }
        }

        private void UpdateMargin()
        {
            if (MarginUpdated != null)
            {
                MarginUpdated();
            }
        }

        private void UpdateModel()
        {
            if (ModelUpdated != null)
            {
                ModelUpdated();
            }
        }

        /// <summary>
        /// Rows are min(max(bids, asks), MarketDepth). Example: 5 bids, 3 asks and depth 4 give 4
        /// rows, where row 3 has NaN ask price and volume and the ask sum covers 3 levels.
        /// </summary>
        private void SetDepthOfMarket(bool isClearList = false)
        {
            DepthOfMarketItem prevItem = null;

            lock (_objDepthOfMarketLocker)
            {
                if (isClearList)
                {
                    _lstDepthOfMarket.Clear();
                }

                _bidVolumeSum = 0.0;
                _askVolumeSum = 0.0;

                int maxLength = Math.Max(_Bids.Length, _Asks.Length);
                maxLength = Math.Min(maxLength, MarketDepth);
                for (int i = 0; i < maxLength; i++)
                {
                    Double bidValue;
                    Double bidVolume;
                    if (i < _Bids.Length)
                    {
                        bidValue = _Bids[i].Price;
                        bidVolume = _Bids[i].Volume;

                        _bidVolumeSum += bidVolume;
                    }
                    else
                    {
                        bidValue = Double.NaN;
                        bidVolume = Double.NaN;
                    }

                    Double askValue;
                    Double askVolume;
                    if (i < _Asks.Length)
                    {
                        askValue = _Asks[i].Price;
                        askVolume = _Asks[i].Volume;

                        _askVolumeSum += askVolume;
                    }
                    else
                    {
                        askValue = Double.NaN;
                        askVolume = Double.NaN;
                    }

                    // The row above, already updated in this pass, is passed to each new item; the
                    // first row gets null.
                    if (i - 1 < _lstDepthOfMarket.Count && i > 0)
                    {
                        prevItem = _lstDepthOfMarket[i - 1];
                    }
                    else
                    {
                        prevItem = null;
                    }

                    // A row object is kept when its four values are equal. Otherwise a new item
                    // replaces it, or a new item is appended past the current end.
                    if (i >= _lstDepthOfMarket.Count || _lstDepthOfMarket[i] == null)
                    {
                        _lstDepthOfMarket.Add(new DepthOfMarketItem(bidValue, bidVolume, askValue, askVolume, _priceFormat,
                                                                    _lotSize, _isDepthOfMarketInMio, prevItem, _digits));
                    }
                    else if (!_lstDepthOfMarket[i].Equals(bidValue, bidVolume, askValue, askVolume))
                    {
                        _lstDepthOfMarket[i] = new DepthOfMarketItem(bidValue, bidVolume, askValue, askVolume, _priceFormat,
                                                                     _lotSize, _isDepthOfMarketInMio, prevItem, _digits);
                    }
                }

                // Rows left over from a deeper ladder or a larger depth are removed from the end.
                while (_lstDepthOfMarket.Count > maxLength)
                {
                    int idx = _lstDepthOfMarket.Count - 1;
                    if (idx < 0)
                    {
                        break;
                    }

                    _lstDepthOfMarket.RemoveAt(idx);
                }
            }
        }



        private void CalculateVWAP()
        {
            // Asks round up and bids round down, so each price is the worse side for the trader.
            // The ask side sets the buy overload flag and the bid side the sell flag.
            _vwapAsk.OriginalVal = (double)CalculateVWAPByArr(_Asks, true, out _isBuyVwapOverload);
            _vwapBid.OriginalVal = (double)CalculateVWAPByArr(_Bids, false, out _isSellVwapOverload);
        }

        /// <summary>
        /// Levels are consumed in order until VolumeInLots is filled. A non-positive volume returns
        /// the top price, or 0 for an empty side. A positive volume on an empty side also gives 0.
        /// </summary>
        private decimal CalculateVWAPByArr(QuoteEntry[] arr, bool isRoundUp, out bool isVwapOverload)
        {
            isVwapOverload = false;
            decimal sum = 0;
            decimal volSum = 0;
            decimal volumeInLots = VolumeInLots;
            if (volumeInLots <= 0)
            {
                if (arr.Length > 0)
                {
                    return (decimal)arr[0].Price;
                }
                return 0;
            }

            decimal volCur;
            for (int i = 0; i < arr.Length; i++)
            {
                // Example: 150000 against asks (1.1000, 100000) and (1.1001, 100000). The first
                // level is taken whole and the remaining 50000 comes from the second. 165005 /
                // 150000 = 1.1000333, rounded up at 5 digits to 1.10004.
                if (volumeInLots > (decimal)arr[i].Volume)
                {
                    // On the last level, with volume still left over, the level is taken whole and
                    // the overload flag is set. The average then covers the entire ladder.
                    if (i == arr.Length - 1)
                    {
                        if (volumeInLots > (decimal)arr[i].Volume)
                        {
                            isVwapOverload = true;
                            volCur = (decimal)arr[i].Volume;
                        }
                        else
                        {
                            volCur = volumeInLots;
                        }
                    }
                    else
                    {
                        volCur = (decimal)arr[i].Volume;
                    }
                    sum += (decimal)arr[i].Price * volCur;
                    volSum += volCur;
                    volumeInLots -= volCur;
                }
                else
                {
                    sum += (decimal)arr[i].Price * volumeInLots;
                    volSum += volumeInLots;
                    break;
                }
            }

            if (volSum == 0)
            {
                return 0;
            }

            decimal ret = sum / volSum;
            // Example with 5 digits: mult is 100000, so 1.1000333 × mult is 110003.33, ceiling
            // 110004, giving 1.10004.
            decimal mult = (decimal)Math.Pow(10, _digits);
            if (isRoundUp)
            {
                ret = Math.Ceiling(ret * mult) / mult;
            }
            else
            {
                ret = Math.Floor(ret * mult) / mult;
            }
            return ret;
        }

        /// <summary>
        /// This also updates the public BidIsGrowing and AskIsGrowing direction fields.
        /// </summary>
        private void SetBestAskBid(double bid, double ask)
        {
            SetSimpleBestAskBid(ref _simpleBestBid, ref BidIsGrowing, bid);
            SetSimpleBestAskBid(ref _simpleBestAsk, ref AskIsGrowing, ask);
        }

        /// <summary>
        /// Controls are disabled before the task starts. The continuation runs after the task ends
        /// whether or not the action threw, and it checks only _lastError.
        /// </summary>
        private void RunAsyncAndDisableGUI(Action act)
        {
            IsControlEnabled = false;
            _taskClickOnBtn = Task.Factory.StartNew(act);
            _taskClickOnBtn.ContinueWith(RunAfterOpenCloseOrder);
        }

        private void RunAfterOpenCloseOrder(Task task)
        {
            // The error is shown if there is one, then cleared so the next action starts with an
            // empty error. Controls are re-enabled, still subject to IsControlEnabled's own
            // conditions.
            if (!String.IsNullOrEmpty(_lastError))
            {
                ShowErrorMsg(_lastError);
            }
            _lastError = string.Empty;
            IsControlEnabled = true;
        }

        private bool CheckIfMetaReady()
        {
            if (!_isMetaFirstTickCome)
            {
                // The message is shown only if IsShowErrorMessage is on and MsgBoxUpdated is set;
                // the method returns false either way.
                ShowErrorMsg(@"Meta feed is not ready for trading");
            }
            return _isMetaFirstTickCome;
        }

        internal void OnSell()
        {
            // Orders that need a volume stop here when it is zero or negative. Close and delete
            // actions skip this volume check.
            if (!CheckIfMetaReady() || Volume <= 0)
            {
                return;
            }

            StoreVolume();

            // The message text is also the key that OnOperationConfirmed matches, so changing it
            // here requires the same change there.
            if (_confirmUserAction)
            {
                MsgBoxMessage = @"Are you sure to Sell by market?";
                IsConfirmMsgVisible = true;
                return;
            }

            RunAsyncAndDisableGUI(RunSell);
        }

        private void RunSell()
        {
            CreateOrder(true);
        }

        internal void OnBuy()
        {
            if (!CheckIfMetaReady() || Volume <= 0)
            {
                return;
            }

            StoreVolume();

            if (_confirmUserAction)
            {
                MsgBoxMessage = @"Are you sure to Buy by market?";
                IsConfirmMsgVisible = true;
                return;
            }

            RunAsyncAndDisableGUI(RunBuy);
        }

        private void RunBuy()
        {
            CreateOrder(false);
        }

        internal void OnCloseAll()
        {
            if (!CheckIfMetaReady())
            {
                return;
            }

            if (_confirmUserAction)
            {
                MsgBoxMessage = @"Are you sure to Close all orders?";
                IsConfirmMsgVisible = true;
                return;
            }

            RunAsyncAndDisableGUI(RunCloseAll);
        }

        private void RunCloseAll()
        {
            if (_trader != null)
            {
                _lastError = _trader.CloseAll();
            }
        }

        internal void OnCP()
        {
            if (!CheckIfMetaReady())
            {
                return;
            }

            if (_confirmUserAction)
            {
                MsgBoxMessage = @"Are you sure to Close all profit orders?";
                IsConfirmMsgVisible = true;
                return;
            }

            RunAsyncAndDisableGUI(RunCP);
        }

        private void RunCP()
        {
            if (_trader != null)
            {
                _lastError = _trader.CloseProfit();
            }
        }

        internal void OnCL()
        {
            if (!CheckIfMetaReady())
            {
                return;
            }

            if (_confirmUserAction)
            {
                MsgBoxMessage = @"Are you sure to Close all loss orders?";
                IsConfirmMsgVisible = true;
                return;
            }

            RunAsyncAndDisableGUI(RunCL);
        }

        private void RunCL()
        {
            if (_trader != null)
            {
                _lastError = _trader.CloseLoss();
            }
        }

        internal void OnCB()
        {
            if (!CheckIfMetaReady())
            {
                return;
            }

            if (_confirmUserAction)
            {
                MsgBoxMessage = @"Are you sure to Close all Buy orders?";
                IsConfirmMsgVisible = true;
                return;
            }

            RunAsyncAndDisableGUI(RunCB);
        }

        private void RunCB()
        {
            if (_trader != null)
            {
                _lastError = _trader.CloseAllBuy();
            }
        }

        internal void OnCsSimple()
        {
            if (!CheckIfMetaReady())
            {
                return;
            }

            if (_confirmUserAction)
            {
                MsgBoxMessage = @"Are you sure to Close all Sell orders?";
                IsConfirmMsgVisible = true;
                return;
            }

            RunAsyncAndDisableGUI(RunCsSimple);
        }

        private void RunCsSimple()
        {
            if (_trader != null)
            {
                _lastError = _trader.CloseAllSell();
            }
        }

        internal void OnCS()
        {
            if (!CheckIfMetaReady())
            {
                return;
            }

            if (_confirmUserAction)
            {
                MsgBoxMessage = @"Are you sure to Close partially all orders?";
                IsConfirmMsgVisible = true;
                return;
            }

            RunAsyncAndDisableGUI(RunCS);
        }

        private void RunCS()
        {
            // No null check on the trader is made here, unlike the other Run methods.
            int percentage = Convert.ToInt32(_csPercentage);
            _lastError = _trader.CloseByVolumePercentage(percentage);
        }

        internal void OnLimit()
        {
            if (!CheckIfMetaReady() || Volume <= 0)
            {
                return;
            }

            StoreVolume();

            if (_confirmUserAction)
            {
                MsgBoxMessage = @"Are you sure to Place Limit order?";
                IsConfirmMsgVisible = true;
                return;
            }

            RunAsyncAndDisableGUI(RunLimit);
        }

        private void RunLimit()
        {
            CreatePendingOrder(true);
        }

        internal void OnStop()
        {
            if (!CheckIfMetaReady() || Volume <= 0)
            {
                return;
            }

            StoreVolume();

            if (_confirmUserAction)
            {
                MsgBoxMessage = @"Are you sure to Place Stop order?";
                IsConfirmMsgVisible = true;
                return;
            }

            RunAsyncAndDisableGUI(RunStop);
        }

        private void RunStop()
        {
            CreatePendingOrder(false);
        }

        internal void OnLimits()
        {
            if (!CheckIfMetaReady())
            {
                return;
            }

            if (_confirmUserAction)
            {
                MsgBoxMessage = @"Are you sure to Delete all Limit orders?";
                IsConfirmMsgVisible = true;
                return;
            }

            RunAsyncAndDisableGUI(RunLimits);
        }

        private void RunLimits()
        {
            if (_trader != null)
            {
                _lastError = _trader.ClosePending(0);
            }
        }

        internal void OnStops()
        {
            if (!CheckIfMetaReady())
            {
                return;
            }

            if (_confirmUserAction)
            {
                MsgBoxMessage = @"Are you sure to Delete all Stop orders?";
                IsConfirmMsgVisible = true;
                return;
            }

            RunAsyncAndDisableGUI(RunStops);
        }

        private void RunStops()
        {
            if (_trader != null)
            {
                _lastError = _trader.ClosePending(1);
            }
        }

        internal void OnSymb()
        {
            if (!CheckIfMetaReady())
            {
                return;
            }

            if (_confirmUserAction)
            {
                MsgBoxMessage = @"Are you sure to Delete all Pending orders by current Symbol?";
                IsConfirmMsgVisible = true;
                return;
            }

            RunAsyncAndDisableGUI(RunSymb);
        }

        private void RunSymb()
        {
            if (_trader != null)
            {
                _lastError = _trader.ClosePending(2);
            }
        }

        internal void OnAll()
        {
            if (!CheckIfMetaReady())
            {
                return;
            }

            if (_confirmUserAction)
            {
                MsgBoxMessage = @"Are you sure to Delete all Pending orders?";
                IsConfirmMsgVisible = true;
                return;
            }

            RunAsyncAndDisableGUI(RunAll);
        }

        private void RunAll()
        {
            if (_trader != null)
            {
                _lastError = _trader.ClosePending(3);
            }
        }

        /// <summary>
        /// Market orders use the best price, never the VWAP: sells at the best bid and buys at the
        /// best ask.
        /// </summary>
        private void CreateOrder(bool isSell)
        {
            if (_trader != null)
            {
                string symbol = _trader.FullSymbolName;

                int op;
                double volume = (double)_volume;
                decimal price;

                // Example: 5 digits gives 0.0001 and 3 digits gives 0.01. With 5 digits, a stop
                // loss of 30 becomes 0.003.
                decimal pointsFactor = (decimal)Math.Pow(10, -_digits + 1);
                decimal mrgnTP = _pendingTpValue * pointsFactor;
                decimal mrgnSL = _pendingSlValue * pointsFactor;

                // The offsets are signed by direction. A sell passes a negative take profit and a
                // positive stop loss, and a buy the reverse.
                if (isSell)
                {
                    op = 1; // sell
                    price = (decimal)_simpleBestBid.OriginalVal;
                    mrgnTP = -mrgnTP;
                }
                else
                {
                    op = 0; // buy
                    price = (decimal)_simpleBestAsk.OriginalVal;
                    mrgnSL = -mrgnSL;
                }

                // The result is a string stored as _lastError, which RunAfterOpenCloseOrder shows
                // once the task ends.
                _lastError = _trader.OrderSend(symbol, op, volume, (double)price, 0, (double)mrgnSL, (double)mrgnTP, _Comment);
            }
        }

        private void ShowErrorMsg(string errMsg)
        {
            // Errors are suppressed when the user turned them off, when the text is empty, or when
            // no view handler is attached.
            if (IsShowErrorMessage && !String.IsNullOrEmpty(errMsg) && MsgBoxUpdated != null)
            {
                MsgBoxMessage = errMsg;

                IsErrMsgVisible = true;
                MsgBoxUpdated();
            }
        }

        /// <summary>
        /// The price comes from PendingPrice, and the direction from IsPendingOrderBuy with the
        /// same SL/TP sign rule as CreateOrder.
        /// </summary>
        private void CreatePendingOrder(bool isLimit)
        {
            if (_trader != null)
            {
                decimal pointsFactor = (decimal)Math.Pow(10, -_digits + 1);
                decimal price = _pendingPrice;
                string symbol = _trader.FullSymbolName;
                double volume = (double)_volume;
                int op;
                decimal mrgnTP = _pendingTpValue * pointsFactor;
                decimal mrgnSL = _pendingSlValue * pointsFactor;

                if (IsPendingOrderBuy)
                {
                    op = isLimit ? 2 : 4; // 2 - buyLimit, 4 - buyStop
                    mrgnSL = -mrgnSL;
                }
                else
                {
                    op = isLimit ? 3 : 5; // 3 - sellLimit, 5 - sellStop
                    mrgnTP = -mrgnTP;
                }

                _lastError = _trader.OrderSend(symbol, op, volume, (double)price, 0, (double)mrgnSL, (double)mrgnTP, _Comment);
            }
        }


        internal void OnCloseApp()
        {
            if (CloseApp != null)
            {
                CloseApp();
            }
        }

        internal void OnOperationConfirmed()
        {
            // The message is read first because hiding the box empties it. An error message or an
            // unknown text matches no case, so nothing runs.
            string theMsgBoxMessage = MsgBoxMessage;
            IsMsgBoxVisible = false;

            switch (theMsgBoxMessage)
            {
                case "Are you sure to Sell by market?":
                    RunAsyncAndDisableGUI(RunSell);
                    break;
                case "Are you sure to Buy by market?":
                    RunAsyncAndDisableGUI(RunBuy);
                    break;
                case "Are you sure to Close all orders?":
                    RunAsyncAndDisableGUI(RunCloseAll);
                    break;
                case "Are you sure to Close all profit orders?":
                    RunAsyncAndDisableGUI(RunCP);
                    break;
                case "Are you sure to Close all loss orders?":
                    RunAsyncAndDisableGUI(RunCL);
                    break;
                case "Are you sure to Close all Buy orders?":
                    RunAsyncAndDisableGUI(RunCB);
                    break;
                case "Are you sure to Close all Sell orders?":
                    RunAsyncAndDisableGUI(RunCsSimple);
                    break;
                case "Are you sure to Close partially all orders?":
                    RunAsyncAndDisableGUI(RunCS);
                    break;
                case "Are you sure to Place Limit order?":
                    RunAsyncAndDisableGUI(RunLimit);
                    break;
                case "Are you sure to Place Stop order?":
                    RunAsyncAndDisableGUI(RunStop);
                    break;
                case "Are you sure to Delete all Limit orders?":
                    RunAsyncAndDisableGUI(RunLimits);
                    break;
                case "Are you sure to Delete all Stop orders?":
                    RunAsyncAndDisableGUI(RunStops);
                    break;
                case "Are you sure to Delete all Pending orders by current Symbol?":
                    RunAsyncAndDisableGUI(RunSymb);
                    break;
                case "Are you sure to Delete all Pending orders?":
                    RunAsyncAndDisableGUI(RunAll);
                    break;
            }
        }

        internal void OnOperationCanceled()
        {
            IsMsgBoxVisible = false;
        }

        internal void OnResetSettings(int selectedTab)
        {
            // Tab 0 resets the plugin defaults and applies transparency, scale, presets and the
            // lowest preset volume. Tabs 1 to 6 reload one connection: ECN demo, ECN live, STP
            // demo, STP live, CRYPTO demo and CRYPTO live, in that order.
            switch (selectedTab)
            {
                case 0:
                    _defaultPluginSettingsDM.InitDefault();
                    Transparency = _defaultPluginSettingsDM.Transparency;
                    MainFormScale = _defaultPluginSettingsDM.MainFormScale;

                    _Volumes.InitFromArray(_defaultPluginSettingsDM.ArVolume);
                    Volume = _Volumes.GetTheLowest();

                    if (NeedsToUpdatePluginSettingsOfView != null)
                    {
                        NeedsToUpdatePluginSettingsOfView();
                    }
                    break;
                case 1:
                    Configuration.GetDefaultConnection(MetaCompany.ToString(), ConnectionType.ECN, true, ref _connectionEcnDemo.Connection, out String _symbolPostfixEcnDemo);
                    // The existing symbol postfix is kept when the default lookup returns none.
                    if (_symbolPostfixEcnDemo != null)
                    {
                        _connectionEcnDemo.SymbolPostfix = _symbolPostfixEcnDemo;
                    }
                    break;
                case 2:
                    Configuration.GetDefaultConnection(MetaCompany.ToString(), ConnectionType.ECN, false, ref _connectionEcnLive.Connection, out String _symbolPostfixEcnLive);
                    if (_symbolPostfixEcnLive != null)
                    {
                        _connectionEcnLive.SymbolPostfix = _symbolPostfixEcnLive;
                    }
                    break;
                case 3:
                    Configuration.GetDefaultConnection(MetaCompany.ToString(), ConnectionType.STP, true, ref _connectionStpDemo.Connection, out String _symbolPostfixStpDemo);
                    if (_symbolPostfixStpDemo != null)
                    {
                        _connectionStpDemo.SymbolPostfix = _symbolPostfixStpDemo;
                    }
                    break;
                case 4:
                    Configuration.GetDefaultConnection(MetaCompany.ToString(), ConnectionType.STP, false, ref _connectionStpLive.Connection, out String _symbolPostfixStpLive);
                    if (_symbolPostfixStpLive != null)
                    {
                        _connectionStpLive.SymbolPostfix = _symbolPostfixStpLive;
                    }
                    break;
                case 5:
                    Configuration.GetDefaultConnection(MetaCompany.ToString(), ConnectionType.CRYPTO, true, ref _connectionCryptoDemo.Connection, out String _symbolPostfixCryptoDemo);
                    if (_symbolPostfixCryptoDemo != null)
                    {
                        _connectionCryptoDemo.SymbolPostfix = _symbolPostfixCryptoDemo;
                    }
                    break;
                case 6:
                    Configuration.GetDefaultConnection(MetaCompany.ToString(), ConnectionType.CRYPTO, false, ref _connectionCryptoLive.Connection, out String _symbolPostfixCryptoLive);
                    if (_symbolPostfixCryptoLive != null)
                    {
                        _connectionCryptoLive.SymbolPostfix = _symbolPostfixCryptoLive;
                    }
                    break;
            }

            // The settings view model is told to refresh for every tab, including unknown ones.
            if (UpdateDefaultSettingsVM != null)
            {
                UpdateDefaultSettingsVM();
            }
        }

        internal void OnUpdateConnection(int selectedTab)
        {
            ConnectionSettingsExt connSettings = null;
            string theMeta = MetaCompany.ToString();
            ConnectionType connType = ConnectionType.ECN;
            bool isDemo = false;

            // This uses the same tab mapping as OnResetSettings. For any other tab connSettings
            // stays null, so the settings fetched below are discarded.
            switch (selectedTab)
            {
                case 1:
                    connType = ConnectionType.ECN;
                    isDemo = true;
                    connSettings = _connectionEcnDemo;
                    break;
                case 2:
                    connType = ConnectionType.ECN;
                    isDemo = false;
                    connSettings = _connectionEcnLive;
                    break;
                case 3:
                    connType = ConnectionType.STP;
                    isDemo = true;
                    connSettings = _connectionStpDemo;
                    break;
                case 4:
                    connType = ConnectionType.STP;
                    isDemo = false;
                    connSettings = _connectionStpLive;
                    break;
                case 5:
                    connType = ConnectionType.CRYPTO;
                    isDemo = true;
                    connSettings = _connectionCryptoDemo;
                    break;
                case 6:
                    connType = ConnectionType.CRYPTO;
                    isDemo = false;
                    connSettings = _connectionCryptoLive;
                    break;
            }

            ConnectionSettingsExt newConnSettings = ConfigurationLoader.GetConnectionSettingsFromService(theMeta, connType, isDemo);
            if (newConnSettings != null && connSettings != null)
            {
                // The fetched values are copied into this model's settings object and also saved
                // as the loader's defaults for the same company, type and mode.
                newConnSettings.CopyTo(ref connSettings);
                ConfigurationLoader.UpdateDefaultConnectionSettings(theMeta, connType, isDemo, newConnSettings);

                if (UpdateDefaultSettingsVM != null)
                {
                    UpdateDefaultSettingsVM();
                }
            }
        }

        internal void OnOkPluginSettingsWnd()
        {
            // The settings for the active connection type and mode are applied. When there are
            // none, the subscription and postfix are left untouched.
            ConnectionSettingsExt connSettings = GetCurrentConnectionSettings();
            if (connSettings != null)
            {
                // The order matters: unsubscribe, apply the new depth and postfix, then subscribe
                // again under the new values.
                if (UnSubscribeOnSymbol != null)
                {
                    UnSubscribeOnSymbol();
                }

                MarketDepth = connSettings.MarketDepth;
                SymbolPostfix = connSettings.SymbolPostfix;
                if (_trader != null)
                {
                    _trader.SymbolPostfix = connSettings.SymbolPostfix;
                    // The postfix is read back from the trader, so the model holds whatever the
                    // trader stored after the assignment.
                    SymbolPostfix = _trader.SymbolPostfix;
                    SymbolPlusPostfix = _trader.SymbolPlusPostfix;
                }

                if (SubscribeOnSymbol != null)
                {
                    SubscribeOnSymbol();
                }
            }

            // Apply Settings, Close wnd
            ApplyPluginSettings(_defaultPluginSettingsDM);

            // The working default plugin settings are applied to this panel first, and then the
            // configuration is saved.
            if (SaveDefaultConfiguration != null)
            {
                SaveDefaultConfiguration();
            }
        }

        internal void OnApplySettingsToAll(int selectedTab)
        {
            // Only tab 0, the plugin settings, can be applied to all plugins. Other tabs do
            // nothing.
            switch (selectedTab)
            {
                case 0: // PluginSettings
                    if (ApplySettingsToAllPlugins != null)
                    {
                        ApplySettingsToAllPlugins(_defaultPluginSettingsDM);
                    }

                    if (SaveDefaultConfiguration != null)
                    {
                        SaveDefaultConfiguration();
                    }
                    break;
            }
        }

        internal string NewVersionMsg { get; set; }

        internal string CurrentVersionMsg { get; set; }

        internal bool IsMsgBox_NewVerMsgVisible { get; set; }

        internal string NewVersionUri { get; set; }

        internal string FdkVersion { get; set; }

        private Version _version;
        private void ReadCurrentVersion()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version; // Like "2.14.30822"
            // The Revision part is dropped. Because an undefined revision compares as lower, a
            // latest version of 2.14.30822.1 counts as newer than the current 2.14.30822.
            _version = new Version(version.Major, version.Minor, version.Build);
        }

        internal void CheckVersion2(NewVersionInfoEventArgs e)
        {
            // The Version constructor throws on a malformed string, and nothing here catches it.
            Version latestVersion = new Version(e.LatestClientVersion);
            NewVersionUri = e.Address;
            ReadCurrentVersion();
            // The box is shown only when the server reports a newer version and a view handler is
            // attached.
            if (_version < latestVersion && MsgBoxUpdated != null)
            {
                CurrentVersionMsg = String.Format("Current version: {0}.{1}", _version.Major, _version.Minor);
                NewVersionMsg = String.Format("New version: {0}", latestVersion);

                IsNewVersionMsgVisible = true;
                MsgBoxUpdated();
            }
        }

        internal void OnDownloadNewVersion()
        {
            try
            {
                IsMsgBoxVisible = false;
                Uri uri;
                // Only absolute http or https addresses are opened. Anything else is ignored, and
                // any exception from starting the process is swallowed.
                if (Uri.TryCreate(NewVersionUri, UriKind.Absolute, out uri)
                    && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    Process.Start(uri.AbsoluteUri);
                }
            }
            catch
            {
            }
        }
    }
}
