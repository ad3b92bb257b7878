/*
 * A WPF view model that exposes one ChartDataModel to the one-click trading window. Most
 * properties read straight through to the model, and a few setters write back to it. The
 * constructor subscribes to the model's events, and each handler raises PropertyChanged for the
 * property names that depend on the changed state, so bindings re-read them. The widest refresh,
 * DmOnModelUpdated, first copies the model's depth-of-market list into a bound
 * ObservableCollection under the model's lock, then notifies the price, position and margin
 * properties. Most commands forward to the model method of the same name and then refresh the
 * message-box and enabled-state properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using SelveRel.OneClickTrading.NET.ChartModel;

using SelveRel.OneClickTrading.NET.Common;

namespace SelveRel.OneClickTrading.NET.WpfBlackSkin.ViewModel
{
    class OneClickTraderViewModel : ViewModelBase
    {
        /// <summary>
        /// The model behind every property here; apart from the depth-of-market rows, this class
        /// keeps no state of its own, so every getter returns whatever the model holds at that
        /// moment.
        /// </summary>
        private ChartDataModel _dm;

        /// <summary>
        /// Bound to the view as ArDepthOfMarket. It is created once and only changed in place by
        /// UpdateDepthOfMarket, so a binding made when the view is created keeps pointing at the
        /// live rows.
        /// </summary>
        private ObservableCollection<DepthOfMarketItem> _arDepthOfMarket = new ObservableCollection<DepthOfMarketItem>();


        #region Commands

        private RelayCommand _sellCmd;
        private RelayCommand _buyCmd;
        private RelayCommand _closeAllCmd;
        private RelayCommand _cpCmd;
        private RelayCommand _clCmd;
        private RelayCommand _cbCmd;
        private RelayCommand _csSimpleCmd;
        private RelayCommand _csCmd;
        private RelayCommand _limitCmd;
        private RelayCommand _stopCmd;
        private RelayCommand _limitsCmd;
        private RelayCommand _stopsCmd;
        private RelayCommand _symbCmd;
        private RelayCommand _allCmd;
        private RelayCommand _closeAppCmd;
        private RelayCommand _operationConfirmedCmd;
        private RelayCommand _operationCanceledCmd;
        private RelayCommand _downloadNewVersionCmd;

        #endregion


        /// <summary>
        /// dm must be non-null, and so must dm._Volumes, because both are dereferenced to subscribe
        /// handlers. After this, model events drive the notifications below, and user actions reach
        /// the model through the commands created at the end.
        /// </summary>
        internal OneClickTraderViewModel(ChartDataModel dm)
        {
            _dm = dm;
            _dm.ModelUpdated += DmOnModelUpdated;
            _dm.MsgBoxUpdated += UpdateMsgBoxCtrls;
            _dm.ControlEnabledChanged += DmOnControlEnabledChanged;
            _dm.NeedsToUpdatePluginSettingsOfView += DmOnPluginSettingsUpdated;
            _dm.PriceLengthChanged += DmOnPriceLengthChanged;
            _dm.SpreadLengthChanged += DmOnSpreadLengthChanged;
            _dm.L2RequiredChanged += OnL2RequiredChanged;
            _dm.MarginUpdated += DmOnMarginUpdated;
            _dm.TrafficLightChanged += DmOnTrafficLightUpdated;
            _dm._Volumes.VolumesUpdated += DmOnVolumesUpdated;
            _dm.MainFormScaleChanged += DmOnMainFormScaleChanged;

            // Each command wraps a private handler of this class. The command properties also have
            // setters, so a caller can replace a command after construction.
            _sellCmd = new RelayCommand(OnSell);
            _buyCmd = new RelayCommand(OnBuy);
            _closeAllCmd = new RelayCommand(OnCloseAll);
            _cpCmd = new RelayCommand(OnCP);
            _clCmd = new RelayCommand(OnCL);
            _cbCmd = new RelayCommand(OnCB);
            _csSimpleCmd = new RelayCommand(OnCsSimple);
            _csCmd = new RelayCommand(OnCS);
            _limitCmd = new RelayCommand(OnLimit);
            _stopCmd = new RelayCommand(OnStop);
            _limitsCmd = new RelayCommand(OnLimits);
            _stopsCmd = new RelayCommand(OnStops);
            _symbCmd = new RelayCommand(OnSymb);
            _allCmd = new RelayCommand(OnAll);
            _closeAppCmd = new RelayCommand(OnCloseApp);
            _operationConfirmedCmd = new RelayCommand(OnOperationConfirmed);
            _operationCanceledCmd = new RelayCommand(OnOperationCanceled);
            _downloadNewVersionCmd = new RelayCommand(OnDownloadNewVersion);
        }

        private void DmOnMainFormScaleChanged()
        {
            OnPropertyChanged("ScaleCoefficient");
        }

        private void DmOnVolumesUpdated()
        {
            OnPropertyChanged("CmbVolumeSelectedItem");
            OnPropertyChanged("ArVolume");
        }

        private void DmOnSpreadLengthChanged()
        {
            OnPropertyChanged("IsWideSpread");
        }

        private void DmOnMarginUpdated()
        {
            OnPropertyChanged("Mrgn");
            OnPropertyChanged("MrgnLvl");
        }

        private void DmOnPriceLengthChanged()
        {
            OnPropertyChanged("PriceLength");
        }

        /// <summary>
        /// Both names depend on the model's IsControlEnabled flag, so they are notified together;
        /// one enables the controls and the other shows or hides the blocking overlay.
        /// </summary>
        private void DmOnControlEnabledChanged()
        {
            OnPropertyChanged("IsControlEnabled");
            OnPropertyChanged("IsDisableGridVisible");
        }

        /// <summary>
        /// The depth-of-market rows are synchronised before any notification, because IsGripVisible
        /// reads ArDepthOfMarket.Count and must see the new row count. The call at the end also
        /// refreshes the enabled state after each model update.
        /// </summary>
        private void DmOnModelUpdated()
        {
            UpdateDepthOfMarket();

            OnPropertyChanged("SellLeftDigits");
            OnPropertyChanged("SellMiddleDigits");
            OnPropertyChanged("SellRightDigits");

            OnPropertyChanged("BuyLeftDigits");
            OnPropertyChanged("BuyMiddleDigits");
            OnPropertyChanged("BuyRightDigits");

            OnPropertyChanged("AskIsGrowing");
            OnPropertyChanged("BidIsGrowing");

            OnPropertyChanged("Spread");

            OnPropertyChanged("Low");
            OnPropertyChanged("High");

            OnPropertyChanged("BidVolumeSum");
            OnPropertyChanged("AskVolumeSum");

            OnPropertyChanged("BuyPos");
            OnPropertyChanged("SellPos");
            OnPropertyChanged("BuyAvg");
            OnPropertyChanged("SellAvg");

            OnPropertyChanged("PL");

            OnPropertyChanged("SwapBuy");
            OnPropertyChanged("SwapSell");

            OnPropertyChanged("Mrgn");
            OnPropertyChanged("MrgnLvl");

            OnPropertyChanged("IsSellVwapOverload");
            OnPropertyChanged("IsBuyVwapOverload");

            OnPropertyChanged("IsGripVisible");

            DmOnControlEnabledChanged();
        }

        /// <summary>
        /// Reconciles the displayed rows with the model's list in place instead of replacing the
        /// collection. For example, with 5 rows shown and 8 in the model, slots 0 to 4 are
        /// overwritten and rows 5 to 7 are appended. With 7 shown and 5 in the model, slots 0 to 4
        /// are overwritten and the loop below removes the last two. The whole copy runs under the
        /// model's depth-of-market lock, so the counts used in the loop and in the trim come from
        /// one state of the list, as long as writers take the same lock.
        /// </summary>
        private void UpdateDepthOfMarket()
        {
            lock (_dm._objDepthOfMarketLocker)
            {
                for (int i = 0; i < _dm.LstDepthOfMarket.Count; i++)
                {
                    if (i < _arDepthOfMarket.Count)
                    {
                        _arDepthOfMarket[i] = _dm.LstDepthOfMarket[i];
                    }
                    else
                    {
                        _arDepthOfMarket.Add(_dm.LstDepthOfMarket[i]);
                    }
                }

                while (_arDepthOfMarket.Count > _dm.LstDepthOfMarket.Count)
                {
                    // The index equals the model's count, so each pass drops the first surplus row
                    // until both lengths match. An empty model list clears the collection.
                    _arDepthOfMarket.RemoveAt(_dm.LstDepthOfMarket.Count);
                }
            }
        }

        /// <summary>
        /// Called when the model's plugin settings change. It notifies the settings-bound
        /// properties, re-syncs the volume display (which also refreshes the depth rows), and then
        /// runs the full model refresh, so the depth rows are copied twice on this path.
        /// </summary>
        private void DmOnPluginSettingsUpdated()
        {
            OnPropertyChanged("VolumeStr");
            UpdateCmbPanelVisibilityItems();
            UpdateVwapFields();
            UpdateVolumeProperties();
            OnPropertyChanged("PendingSlValue");
            OnPropertyChanged("PendingTpValue");
            OnPropertyChanged("IsDocked");
            OnPropertyChanged("IsAlwaysOnTop");
            OnPropertyChanged("PanelVisibilitySelectedIndex");
            DmOnModelUpdated();
        }

        /// <summary>
        /// MarginAvailable depends on the traffic-light value, so it is notified here along with
        /// the swap values.
        /// </summary>
        private void DmOnTrafficLightUpdated()
        {
            OnPropertyChanged("TrafficLightVal");

            OnPropertyChanged("MarginAvailable");
            OnPropertyChanged("SwapBuy");
            OnPropertyChanged("SwapSell");
        }


        public decimal ScaleCoefficient
        {
            get { return _dm.MainFormScale; }
        }  

        /// <summary>
        /// True for every traffic-light value except Red.
        /// </summary>
        public bool MarginAvailable
        {
            get { return _dm.TrafficLightVal != TrafficLightEnum.Red; }
        }

        /// <summary>
        /// Exposes the enum as its underlying int for the view.
        /// </summary>
        public int TrafficLightVal
        {
            get { return (int)_dm.TrafficLightVal; }
        }

        public string SymbolName
        {
            get
            {
                return _dm.SymbolLong;
            }
        }

        public string CmbVolumeSelectedItem
        {
            get { return null; } // fake getter, becasuse there is needed double binding for set value from _dm and get selected value from user clicks
            set { }
        }

        public decimal[] ArVolume
        {
            get
            {
                return _dm.ArVolume;
            }
        }

        /// <summary>
        /// The setter stores the text in the model and then runs the full model refresh, so every
        /// value the view shows from the model is re-read after a volume edit.
        /// </summary>
        public string VolumeStr
        {
            get
            {
                return _dm.VolumeStr;
            }
            set
            {
                _dm.VolumeStr = value;

                OnPropertyChanged("VolumeStr");

                DmOnModelUpdated();
            }
        }

        /// <summary>
        /// Changing the selected panel changes which panels the model reports as visible, so the
        /// setter also re-notifies those visibility properties.
        /// </summary>
        public int PanelVisibilitySelectedIndex
        {
            get { return _dm.PanelVisibilitySelectedIndex; }
            set
            {
                _dm.PanelVisibilitySelectedIndex = value;
                OnPropertyChanged("PanelVisibilitySelectedIndex");
                UpdateCmbPanelVisibilityItems();
            }
        }

        private void UpdateCmbPanelVisibilityItems()
        {
            OnPropertyChanged("Level2Visibility");
            OnPropertyChanged("PendingVisibility");
            OnPropertyChanged("ConfirmUserAction");
            OnPropertyChanged("MarginVisibility");
        }

        public bool IsControlEnabled
        {
            get { return _dm.IsControlEnabled; }
        }

        private void OnL2RequiredChanged()
        {
            OnPropertyChanged("CmbBoxLevel2ItmVisibility");
        }

        public Visibility CmbBoxLevel2ItmVisibility
        {
            get { return _dm.L2Required ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// This is the inverse of IsControlEnabled: the overlay is shown while the controls are
        /// disabled. Hidden, unlike Collapsed, keeps the overlay's layout space.
        /// </summary>
        public Visibility IsDisableGridVisible
        {
            get { return _dm.IsControlEnabled ? Visibility.Hidden : Visibility.Visible; }
        }

        public Visibility IsMsgBoxVisible
        {
            get { return _dm.IsMsgBoxVisible ? Visibility.Visible : Visibility.Hidden; }
        }

        public string MsgBoxMessage
        {
            get { return _dm.MsgBoxMessage; }
        }

        public Visibility MarginVisibility
        {
            get { return _dm.MarginVisible ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility Level2Visibility
        {
            get { return _dm.Level2Visible ? Visibility.Visible : Visibility.Collapsed; }
        }

        
        public Visibility PendingVisibility
        {
            get { return _dm.PendingVisible ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility ConfirmUserAction
        {
            get { return _dm.ConfirmUserAction ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility IsVwapVisible
        {
            get { return _dm.IsVWAP ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Shown only when VWAP mode is on and the model flags the sell side as overloaded; if
        /// either is false, the element is collapsed.
        /// </summary>
        public Visibility IsSellVwapOverload
        {
            get { return _dm.IsVWAP && _dm.IsSellVwapOverload ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility IsBuyVwapOverload
        {
            get { return _dm.IsVWAP && _dm.IsBuyVwapOverload ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool IsGripVisible
        {
            // For example, with level 2 visible, 6 rows gives true and 5 rows gives false. The
            // value is false whenever level 2 is hidden.
            get { return _dm.Level2Visible && (ArDepthOfMarket != null) && (ArDepthOfMarket.Count > 5); }
        }

        /// <summary>
        /// The sell side shows the model's Bid and the buy side shows its Ask. Each price comes
        /// already split into three string parts by the model.
        /// </summary>
        public string SellLeftDigits
        {
            get { return _dm.Bid.LeftPart; }
        }
        public string SellMiddleDigits
        {
            get { return _dm.Bid.MiddlePart; }
        }
        public string SellRightDigits
        {
            get { return _dm.Bid.RightPart; }
        }

        public string BuyLeftDigits
        {
            get { return _dm.Ask.LeftPart; }
        }
        public string BuyMiddleDigits
        {
            get { return _dm.Ask.MiddlePart; }
        }
        public string BuyRightDigits
        {
            get { return _dm.Ask.RightPart; }
        }

        public int BidIsGrowing
        {
            get { return _dm.BidIsGrowing; }
        }

        public int AskIsGrowing
        {
            get { return _dm.AskIsGrowing; }
        }

        public string Spread
        {
            get { return _dm.Mt4Spread; }
        }

        /// <summary>
        /// Static, so one buffer is shared by all instances. Low and High each clear it before
        /// building their text and return a new string through ToString.
        /// </summary>
        private static StringBuilder _stringBuilder = new StringBuilder();
        /// <summary>
        /// Builds the label by putting the prefix in front of the model's Low value, as Append
        /// formats it.
        /// </summary>
        public string Low
        {
            get
            {
                _stringBuilder.Clear();
                _stringBuilder.Append("Low: ");
                _stringBuilder.Append(_dm.Low);
                return _stringBuilder.ToString();
            }
        }

        public string High
        {
            get
            {
                _stringBuilder.Clear();
                _stringBuilder.Append("High: ");
                _stringBuilder.Append(_dm.High);
                return _stringBuilder.ToString();
            }
        }

        /// <summary>
        /// The setter writes to the model without raising PropertyChanged, so other bindings to
        /// this value are not refreshed by a write here.
        /// </summary>
        public decimal CsPercentage
        {
            get { return _dm.CsPercentage; }
            set { _dm.CsPercentage = value; }
        }

        /// <summary>
        /// Toggling VWAP notifies IsVWAP and IsVwapVisible, and the full refresh re-reads the
        /// overload indicators, which also depend on this flag.
        /// </summary>
        public bool IsVWAP
        {
            get { return _dm.IsVWAP; }
            set
            {
                _dm.IsVWAP = value;
                UpdateVwapFields();
                DmOnModelUpdated();
            }
        }

        private void UpdateVwapFields()
        {
            OnPropertyChanged("IsVWAP");
            OnPropertyChanged("IsVwapVisible");
        }

        public bool IsDocked
        {
            get { return _dm.IsDocked; }
            set
            {
                _dm.IsDocked = value;
                OnPropertyChanged("IsDocked");
            }
        }

        public bool IsAlwaysOnTop
        {
            get { return _dm.IsAlwaysOnTop; }
            set
            {
                _dm.IsAlwaysOnTop = value;
                OnPropertyChanged("IsAlwaysOnTop");
            }
        }

        /// <summary>
        /// IsPendingOrderBuy and IsPendingOrderSell are two views of one model flag. Each setter
        /// notifies both names, so a pair of radio-style bindings stays in step.
        /// </summary>
        public bool IsPendingOrderBuy
        {
            get { return _dm.IsPendingOrderBuy; }
            set
            {
                _dm.IsPendingOrderBuy = value;
                OnPropertyChanged("IsPendingOrderBuy");
                OnPropertyChanged("IsPendingOrderSell");
            }
        }

        public bool IsPendingOrderSell
        {
            get { return !_dm.IsPendingOrderBuy; }
            set
            {
                _dm.IsPendingOrderBuy = !value;
                OnPropertyChanged("IsPendingOrderBuy");
                OnPropertyChanged("IsPendingOrderSell");
            }
        }

        /// <summary>
        /// IsLots and IsMio mirror the model's IsDepthOfMarketInMio in the same way; setting either
        /// one goes through UpdateVolumeProperties.
        /// </summary>
        public bool IsLots
        {
            get { return !_dm.IsDepthOfMarketInMio; }
            set
            {
                _dm.IsDepthOfMarketInMio = !value;
                UpdateVolumeProperties();
            }
        }

        public bool IsMio
        {
            get { return _dm.IsDepthOfMarketInMio; }
            set
            {
                _dm.IsDepthOfMarketInMio = value;
                UpdateVolumeProperties();
            }
        }

        /// <summary>
        /// Notifies the unit flags and the volume-dependent texts, then re-syncs the depth rows so
        /// they reflect the current unit setting.
        /// </summary>
        private void UpdateVolumeProperties()
        {
            OnPropertyChanged("IsLots");
            OnPropertyChanged("IsMio");
            OnPropertyChanged("ArDepthOfMarket");
            OnPropertyChanged("BidVolumeSum");
            OnPropertyChanged("AskVolumeSum");
            OnPropertyChanged("BuyPos");
            OnPropertyChanged("SellPos");
            UpdateDepthOfMarket();
        }

        public string BuyPos
        {
            get { return _dm.BuyPos; }
        }

        public string SellPos
        {
            get { return _dm.SellPos; }
        }

        public string BuyAvg
        {
            get { return _dm.BuyAvg; }
        }

        public string SellAvg
        {
            get { return _dm.SellAvg; }
        }

        public string SwapBuy
        {
            get { return _dm.SwapBuy; }
        }

        public string SwapSell
        {
            get { return _dm.SwapSell; }
        }

        public string Mrgn
        {
            get { return _dm.Mrgn; }
        }

        public string MrgnLvl
        {
            get { return _dm.MrgnLvl; }
        }

        public string PL
        {
            get { return _dm.Pl; }
        }

        public string PendingPriceFormat
        {
            get { return _dm.PriceFormat; }
        }

        public decimal PendingPriceIncrement
        {
            get { return _dm.PendingPriceIncrement; }
        }

        /// <summary>
        /// The pending-order setters store the value in the model and notify only their own
        /// property name.
        /// </summary>
        public decimal PendingPriceValue
        {
            get { return _dm.PendingPrice; }
            set
            {
                _dm.PendingPrice = value;
                OnPropertyChanged("PendingPriceValue");
            }
        }

        public decimal PendingTpValue
        {
            get { return _dm.PendingTpValue; }
            set
            {
                _dm.PendingTpValue = value;
                OnPropertyChanged("PendingTpValue");
            }
        }

        public decimal PendingSlValue
        {
            get { return _dm.PendingSlValue; }
            set
            {
                _dm.PendingSlValue = value;
                OnPropertyChanged("PendingSlValue");
            }
        }

        public ObservableCollection<DepthOfMarketItem> ArDepthOfMarket
        {
            get { return _arDepthOfMarket; }
        }

        public string BidVolumeSum
        {
            get { return _dm.BidVolumeSum; }
        }

        public string AskVolumeSum
        {
            get { return _dm.AskVolumeSum; }
        }

        public string NewVersionMsg
        {
            get { return _dm.NewVersionMsg; }
        }

        public string CurrentVersionMsg
        {
            get { return _dm.CurrentVersionMsg; }
        }

        public int PriceLength
        {
            get { return _dm.PriceLength; }
        }

        public bool IsWideSpread
        {
            get { return _dm.IsWideSpread; }
        }

        public RelayCommand SellCmd
        {
            get { return _sellCmd; }
            set { _sellCmd = value; }
        }

        /// <summary>
        /// Each trade handler calls the model's matching action and then calls UpdateMsgBoxCtrls,
        /// so the view re-reads the message box and enabled state that the action may have changed.
        /// </summary>
        private void OnSell()
        {
            _dm.OnSell();
            UpdateMsgBoxCtrls();
        }

        /// <summary>
        /// Also the handler for the model's MsgBoxUpdated event. It first refreshes the
        /// enabled-state pair, then every message-box text and visibility property.
        /// </summary>
        private void UpdateMsgBoxCtrls()
        {
            DmOnControlEnabledChanged();

            OnPropertyChanged("IsMsgBoxVisible");
            OnPropertyChanged("MsgBoxMessage");

            OnPropertyChanged("IsMsgBox_MessageVisible");
            OnPropertyChanged("IsNewVersionTextVisible");
            OnPropertyChanged("LocalMsgBox_CloseVisible");
            OnPropertyChanged("LocalMsgBox_OkCancelVisibility");
            OnPropertyChanged("CurrentVersionMsg");
            OnPropertyChanged("NewVersionMsg");
        }

        public RelayCommand BuyCmd
        {
            get { return _buyCmd; }
            set { _buyCmd = value; }
        }

        private void OnBuy()
        {
            _dm.OnBuy();
            UpdateMsgBoxCtrls();
        }

        public RelayCommand CloseAllCmd
        {
            get { return _closeAllCmd; }
            set { _closeAllCmd = value; }
        }

        private void OnCloseAll()
        {
            _dm.OnCloseAll();
            UpdateMsgBoxCtrls();
        }

        public RelayCommand CpCmd
        {
            get { return _cpCmd; }
            set { _cpCmd = value; }
        }

        private void OnCP()
        {
            _dm.OnCP();
            UpdateMsgBoxCtrls();
        }

        public RelayCommand ClCmd
        {
            get { return _clCmd; }
            set { _clCmd = value; }
        }

        private void OnCL()
        {
            _dm.OnCL();
            UpdateMsgBoxCtrls();
        }

        public RelayCommand CbCmd
        {
            get { return _cbCmd; }
            set { _cbCmd = value; }
        }

        private void OnCB()
        {
            _dm.OnCB();
            UpdateMsgBoxCtrls();
        }

        public RelayCommand CsSimpleCmd
        {
            get { return _csSimpleCmd; }
            set { _csSimpleCmd = value; }
        }

        private void OnCsSimple()
        {
            _dm.OnCsSimple();
            UpdateMsgBoxCtrls();
        }

        public RelayCommand CsCmd
        {
            get { return _csCmd; }
            set { _csCmd = value; }
        }

        private void OnCS()
        {
            _dm.OnCS();
            UpdateMsgBoxCtrls();
        }

        public RelayCommand LimitCmd
        {
            get { return _limitCmd; }
            set { _limitCmd = value; }
        }

        private void OnLimit()
        {
            _dm.OnLimit();
            UpdateMsgBoxCtrls();
        }

        public RelayCommand StopCmd
        {
            get { return _stopCmd; }
            set { _stopCmd = value; }
        }

        private void OnStop()
        {
            _dm.OnStop();
            UpdateMsgBoxCtrls();
        }

        public RelayCommand LimitsCmd
        {
            get { return _limitsCmd; }
            set { _limitsCmd = value; }
        }

        private void OnLimits()
        {
            _dm.OnLimits();
            UpdateMsgBoxCtrls();
        }

        public RelayCommand StopsCmd
        {
            get { return _stopsCmd; }
            set { _stopsCmd = value; }
        }

        private void OnStops()
        {
            _dm.OnStops();
            UpdateMsgBoxCtrls();
        }

        public RelayCommand SymbCmd
        {
            get { return _symbCmd; }
            set { _symbCmd = value; }
        }

        private void OnSymb()
        {
            _dm.OnSymb();
            UpdateMsgBoxCtrls();
        }

        public RelayCommand AllCmd
        {
            get { return _allCmd; }
            set { _allCmd = value; }
        }

        private void OnAll()
        {
            _dm.OnAll();
            UpdateMsgBoxCtrls();
        }

        public RelayCommand CloseAppCmd
        {
            get { return _closeAppCmd; }
            set { _closeAppCmd = value; }
        }

        /// <summary>
        /// Unlike the other command handlers, this one refreshes no view properties after calling
        /// the model.
        /// </summary>
        private void OnCloseApp()
        {
            _dm.OnCloseApp();
        }


        public RelayCommand OperationConfirmedCmd
        {
            get { return _operationConfirmedCmd; }
            set { _operationConfirmedCmd = value; }
        }

        /// <summary>
        /// Handles the confirm and cancel buttons of the in-window message box; the refresh
        /// afterwards re-reads its visibility.
        /// </summary>
        private void OnOperationConfirmed()
        {
            _dm.OnOperationConfirmed();
            UpdateMsgBoxCtrls();
        }

        public RelayCommand OperationCanceledCmd
        {
            get { return _operationCanceledCmd; }
            set { _operationCanceledCmd = value; }
        }

        private void OnOperationCanceled()
        {
            _dm.OnOperationCanceled();
            UpdateMsgBoxCtrls();
        }

        public string NewVersionUri
        {
            get { return _dm.NewVersionUri; }
        }

        public RelayCommand DownloadNewVersionCmd
        {
            get { return _downloadNewVersionCmd; }
            set { _downloadNewVersionCmd = value; }
        }

        private void OnDownloadNewVersion()
        {
            _dm.OnDownloadNewVersion();
            UpdateMsgBoxCtrls();
        }

        /// <summary>
        /// The message-box parts use Hidden rather than Collapsed, so hiding a part leaves its
        /// layout space in place.
        /// </summary>
        public Visibility IsMsgBox_MessageVisible
        {
            get { return _dm.IsMsgBox_MessageVisible ? Visibility.Visible : Visibility.Hidden; }
        }

        public Visibility IsNewVersionTextVisible
        {
            get { return _dm.IsMsgBox_NewVerMsgVisible ? Visibility.Visible : Visibility.Hidden; }
        }

        public Visibility LocalMsgBox_CloseVisible
        {
            get { return _dm.IsMsgBox_CloseBtnVisible ? Visibility.Visible : Visibility.Hidden; }
        }

        public Visibility LocalMsgBox_OkCancelVisibility
        {
            get { return _dm.IsMsgBox_OkCancelBtnVisible ? Visibility.Visible : Visibility.Hidden; }
        }
    }
}
