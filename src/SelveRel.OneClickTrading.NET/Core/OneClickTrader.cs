/*
 * Connects a native trading library to managed callers. A background thread opens a LocalClient on
 * the library at m_dllPath and pumps messages for m_handle, turning symbol-info and order-info
 * messages into events and data-feed calculations. Tick, margin, swap-rate and feed start/stop
 * notifications from the DataFeedEnvironment built in the constructor are filtered and re-raised
 * as this object's own events. The order and close methods call the same native wrapper on the
 * caller's thread and return any failure as the exception message. They do nothing until the loop
 * has received MSG_META_ADVISER_IS_STARTED, and the wrapper fields hold values only while the
 * thread is inside its using block.
 */
using System;
using System.Threading;
using SelveRel.Extended;
using SelveRel.Extended.Events;
using SelveRel.Lrp;
using SelveRel.OneClickTrading.NET.Core;
using SelveRel.OneClickTrading.NET.Core.Generated;

namespace SelveRel.OneClickTrading.NET.Core
{
    internal class OneClickTrader : OneClickTraderBase
    {
        #region Members

        /// <summary>
        /// Message codes returned by GetMessage. Loop treats any positive code as a message, but
        /// SafeProcessMessage acts only on these three; other positive codes go straight to
        /// DispatchMessage unhandled.
        /// </summary>
        private const int MSG_META_ADVISER_IS_STARTED = 1;
        private const int MSG_META_SYMBOL_INFO = 2;
        private const int MSG_META_ORDERS_INFO = 3;

        /// <summary>
        /// Taken only by Start, so that checking the thread state and starting the thread happen as
        /// one step.
        /// </summary>
        private readonly object m_synchronizer = new object();            
        /// <summary>
        /// Set by the message thread when MSG_META_ADVISER_IS_STARTED arrives. Every order and
        /// close method returns early while it is false.
        /// </summary>
        private bool _isStarted = false;
        readonly DataFeedEnvironment _dfe;            
        /// <summary>
        /// Makes the first-tick log line appear once per feed start. OnFeedStarted clears it.
        /// </summary>
        private bool _isFirstTickCome = false;
        
        string m_dllPath = null;
        /// <summary>
        /// Passed to every native call, including GetMessage and DispatchMessage, to identify this
        /// trader to the library.
        /// </summary>
        LPtr m_handle;

        /// <summary>
        /// Kept so the thread's finally block can remove the OnTick handler that SubscribeOnTick
        /// added.
        /// </summary>
        DataFeed m_dataFeed = null;
        Thread m_thread = null;
        /// <summary>
        /// Created and cleared by the message thread, so both are null before the client opens and
        /// after the loop ends.
        /// </summary>
        Generated.OneClickTrader m_oneClickTrader = null;
        Converter m_converter = null;
                
        #endregion

        internal OneClickTrader(Parameters parameters)
            : base(parameters)
        {
            m_dllPath = parameters.DllPath;
            m_handle = parameters.Handle;
            IsServerAllowed = parameters.IsServerAllowed;

            TimeFrame = parameters.TimeFrame;
            AccountServer = parameters.AccountServer;
            Digits = parameters.Digits;
            LotSize = parameters.LotSize;
            TickSize = parameters.TickSize;
            Precision = parameters.Precision;
            Hwnd = parameters.Hwnd;

            // Create fills the static DataFeedBuilder._dfe, which is read on the next line. Margin
            // and MrgnLevel are copied once here and are not refreshed later by this class.
            DataFeedBuilder.Create(parameters, this);
            _dfe = DataFeedBuilder._dfe;
            _dfe.MarginCalculated += OnMarginCalculated;
            _dfe.SwapCurrencyRateCalculated += OnSwapCurrencyRateCalculated;
            _dfe.FeedStopped += OnFeedStopped;
            _dfe.FeedStarted += OnFeedStarted;
            Margin = _dfe.Margin;
            MrgnLevel = _dfe.MrgnLevel;

            // The thread starts as the last step of construction, so messages and events such as
            // Closing can arrive before the caller has attached any handler.
            m_thread = new Thread(ThreadMethod);            
            m_thread.Start();
        }

        /// <summary>
        /// Tick forwarding begins only after this is called. If _dfe or its Instance is null,
        /// nothing is subscribed and OnTick never runs.
        /// </summary>
        internal void SubscribeOnTick()
        {
           if (_dfe != null)
           {
               m_dataFeed = _dfe.Instance;
               if (m_dataFeed != null)
               {
                   m_dataFeed.Tick += OnTick;
               }
           }
        }

        internal void Start()
        {
            // Starts the thread only while its state still carries the Unstarted flag. Holding the
            // lock keeps two callers from both passing the check.
            lock (m_synchronizer)
            {
                if ((m_thread.ThreadState & ThreadState.Unstarted) != 0)
                    m_thread.Start();
            }
        }

        private void OnTick(object sender, TickEventArgs e)
        {
            Symbol symbol;

            // Ticks for symbols missing from _dfe._Symbols are dropped. Of the known symbols, only
            // the one whose MetaSymbolName equals SymbolPlusPostfix is forwarded.
            if (!_dfe._Symbols.TryGetValue(e.Tick.Symbol, out symbol))
                return;
            
            if (symbol.MetaSymbolName == SymbolPlusPostfix)
            {
                if (!_isFirstTickCome)
                {
                    LogWriter.LogFileWriter.WriteToLog(string.Format("The first tick come. Symbol = {0}", SymbolPlusPostfix));
                    _isFirstTickCome = true;
                }

                // Copying the delegate to a local means a handler removed on another thread
                // between the null check and the call cannot cause a null reference.
                TickHandler handler = Tick;
                if (handler != null)
                    handler(this, e);
            }
        }

        private void OnMarginCalculated(object sender, MarginInfoEventArgs e)
        {
            EventHandler<MarginInfoEventArgs> handler = MarginCalculated;
            if (handler != null)
                handler(this, e);
        }

        private void OnSwapCurrencyRateCalculated(object sender, SwapCurrencyRateEventArgs e)
        {
            // Only swap rates for this trader's Symbol are re-raised; rates for other symbols stop
            // here.
            if(e.Symbol == Symbol)
            {
                EventHandler<SwapCurrencyRateEventArgs> handler = SwapCurrencyRateCalculated;
                if (handler != null)
                    handler(this, e);
            }
        }
       
        private void OnFeedStarted()
        {
            // Cleared so that the first tick after a feed restart is logged again.
            _isFirstTickCome = false;

            Action handler = FeedStarted;
            if (handler != null)
                handler();
        }

        private void OnFeedStopped()
        {
            Action handler = FeedStopped;
            if (handler != null)
                handler();
        }

        #region OneClickTrader Events

        /// <summary>
        /// Событие наступает, когда советник начал свою работу.
        /// </summary>
        internal event EventHandler MetaAdviserIsStarted = null;
        
        /// <summary>
        /// Событие наступает в момент, когда появляется новый тик.
        /// </summary>
        internal event TickHandler Tick;
        
        /// <summary>
        /// Событие наступает, когда необходимо обновить информацию о символе.
        /// </summary>
        internal event EventHandler<MetaSymbolInfoEventArgs> MetaSymbolInfo;
        
        /// <summary>
        /// Событие наступает в момент закрытия советника.
        /// </summary>
        internal event EventHandler Closing = null;

        /// <summary>
        /// Событие наступает в момент когда рассчитана маржа.
        /// </summary>
        internal event EventHandler<MarginInfoEventArgs> MarginCalculated;

        /// <summary>
        /// Событие наступает в момент когда рассчитана своп валюта.
        /// </summary>
        internal event EventHandler<SwapCurrencyRateEventArgs> SwapCurrencyRateCalculated;
        
        /// <summary>
        /// Событие наступает в момент остановки передачи данных.
        /// </summary>
        internal event Action FeedStopped;
        
        /// <summary>
        /// Событие наступает во время перезапуска передачи данных.
        /// </summary>
        internal event Action FeedStarted;

        #endregion
        
        private void ThreadMethod()
        {
            try 
            {
                // The string lists the exception type and the OneClickTrader and Converter entry
                // points that the client binds in the library. The using block disposes the client
                // once Loop returns or throws, and any exception ends the thread without being
                // rethrown.
                using (LocalClient client = new LocalClient(
                    m_dllPath,
                    "$Exceptions;" +
                        "MT4Exception@52A1D20BFDC244EEABA87A4C46EAFB2E;" +
                    "$OneClickTrader;" +
                        "GetMessage@15756CE49C16F95EB2FDC0F041808FE4;" +
                        "DispatchMessage@D0610DDD9538BC94D00D0EA597A2227E;" +
                        "OrderSend@884856217799F6D4B09EAF357AF98ADD;" +
                        "CloseAll@EFE0E9EB4935F046D09F4C0CE5237590;" +

                        "CloseProfit@F9E29CB62DE612376E75B621051CB503;" + 
                        "CloseLoss@21385CD87C4DDD96BED2CA3BB02232F6;" +
                        "ClosePending@42DD5D0939EDACCCEBFFAFE92306EADF;" + 
                        "CloseByVolumePercentage@FC213E28732393F38EE00BAE8A19CFBD;" +
                        "PushLevel2@14EB0406635E08C04F95116ADF4FCE8B;" +
                        "PushMargin@9E8B2F5455DC31C2B7CB4132580B5900;" +
                        "CloseAllBuy@9C1BB514989856C70722A75D9ADB3A64;" +
                        "CloseAllSell@6FC850EBAE3964D26D63C4D0BBA50D0D;" +
                    "$Converter;" +
                        "MetaSymbolInfoFromHandle@88646E7DBD99F23C1915B09C48204A13;" +
                        "MetaOrdersInfoFromHandle@D24970728845822ECF445BE1BB774461;" +
                        "MetaSubscribeOnSymbolFromHandle@24A9960DF5E00375EE6C2490C14DC804;" +
                        "MetaUnsubscribeOnSymbolFromHandle@E95910AD3C6DDF6BB7CBE35C936D7299;" + ""))
                {
                    // Both wrappers share this client, so neither can be used once the using block
                    // has disposed it.
                    m_oneClickTrader = new Generated.OneClickTrader(client);
                    m_converter = new Converter(client);
                    Loop();
                }
            }
            catch(Exception)
            {
            }
            finally
            {
                // Runs however the thread ends. It removes the handlers from the current
                // DataFeedBuilder._dfe and from the tick feed, then nulls the wrapper fields so
                // that no later call reaches the disposed client through them.
                DataFeedEnvironment dfe = DataFeedBuilder._dfe;
                if (dfe != null)
                {
                    dfe.MarginCalculated -= OnMarginCalculated;
                    dfe.SwapCurrencyRateCalculated -= OnSwapCurrencyRateCalculated;
                    dfe.FeedStopped -= OnFeedStopped;
                    dfe.FeedStarted -= OnFeedStarted;
                }
                
                m_converter = null;
                m_oneClickTrader = null;

                if (m_dataFeed != null)
                {
                    m_dataFeed.Tick -= OnTick;
                }
                m_dataFeed = null;
            }
        }

        private void Loop()
        {
            // msg starts at 0, so the first pass only fetches. A positive code is processed and
            // then handed back with its data through DispatchMessage. Zero fetches again without
            // processing. A negative code ends the loop and raises Closing. For example, the codes
            // 1, 3, -1 set _isStarted, run ProcessMetaOrdersInfo and then close.
            LPtr data = LPtr.Zero;
            int msg = 0;
            while (msg >= 0)
            {
                if (msg > 0)
                {
                    SafeProcessMessage(msg, data);
                    m_oneClickTrader.DispatchMessage(m_handle, data);
                }

                // Reset before each fetch so that a pointer from the previous message is not
                // carried into the next one.
                data = LPtr.Zero;
                msg = m_oneClickTrader.GetMessage(m_handle, out data);
            }
            RaiseClosing();
        }

        /// <summary>
        /// Exceptions raised while handling a message are swallowed so that one message cannot end
        /// the loop. Loop still calls DispatchMessage afterwards.
        /// </summary>
        private void SafeProcessMessage(int msg, LPtr data)
        {
            try
            {
                if (MSG_META_ADVISER_IS_STARTED == msg)
                {
                    _isStarted = true;
                }
                else if (MSG_META_SYMBOL_INFO == msg)
                {
                    ProcessMetaSymbolInfo(data);
                }
                else if (MSG_META_ORDERS_INFO == msg)
                {
                    ProcessMetaOrdersInfo(data);
                }
            }
            catch (Exception)
            {
            }
        }

        private void ProcessMetaAdviserIsStarted(LPtr data)
        {
            EventHandler eh = MetaAdviserIsStarted;            
            if (eh != null)
                eh(this, EventArgs.Empty);
        }

        /// <summary>
        /// The args are built only when MetaSymbolInfo has a subscriber. Without one, the data is
        /// not converted and CalcSwapCurrencyRate is not called. Handlers see the args before the
        /// swap-rate calculation does.
        /// </summary>
        private void ProcessMetaSymbolInfo(LPtr data)
        {
            EventHandler<MetaSymbolInfoEventArgs> eh = MetaSymbolInfo;
            if (eh != null)
            {
                MetaSymbolInfoEventArgs args = new MetaSymbolInfoEventArgs(data, m_converter);
                eh(this, args);

                if (_dfe != null)
                {
                     _dfe.CalcSwapCurrencyRate(Symbol, SymbolPostfix, args);
                }
            }
        }

        private void ProcessMetaOrdersInfo(LPtr data)
        {
            if (_dfe != null)
            {
                // Margin is calculated from order info only when the base class sets L2Required.
                // Otherwise the message is dispatched without its data being read.
                if (L2Required)
                {
                    MetaOrdersInfoEventArgs args = new MetaOrdersInfoEventArgs(data, m_converter);
                    _dfe.CalculateMargin(args, SymbolPostfix);
                }
            }
        }

        private void RaiseClosing()
        {
            EventHandler eh = Closing;
            if (eh != null)
                eh(this, EventArgs.Empty);
        }

        internal string OrderSend(string symbol, int cmd, double volume,
            double price, int slippage, double stoploss, double takeprofit, string comment = null, int magic = 0,
            DateTime? expiration = null, System.Drawing.Color? arrow_color = null)
        {
            // Before start this returns the same empty string as a successful send, so the result
            // alone does not show whether an order was sent. A null comment becomes empty before
            // the native call.
            if (!_isStarted)
                return string.Empty;

            if (comment == null)
                comment = string.Empty;

            try
            {
                // Converts the nullable expiration and colour to the ints the native call takes. A
                // null expiration becomes 0 and a null colour becomes -1.
                int iexpiration = MT4DateTimeFromDotNetDateTime(expiration);
                int iarrow_color = MT4ColorFromDotNetColor(arrow_color);
                m_oneClickTrader.OrderSend(m_handle, symbol, cmd, volume,
                    price, slippage, stoploss, takeprofit, comment, magic, iexpiration, iarrow_color);
                return string.Empty;
            }
            catch (MT4Exception ex)
            {
                // MT4Exception and any other exception both come back as their message text, which
                // the caller receives instead of an exception.
                return ex.Message;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        
        /// <summary>
        /// CloseAll, CloseProfit, CloseLoss, CloseAllBuy, CloseAllSell, ClosePending and
        /// CloseByVolumePercentage share this pattern: empty string if not started or on success,
        /// otherwise the exception message.
        /// </summary>
        internal string CloseAll()
        {
            if (!_isStarted)
                return string.Empty;
 
            try
            {
                m_oneClickTrader.CloseAll(m_handle);
            }
            catch (MT4Exception ex)
            {
                return ex.Message;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return string.Empty;
        }

        internal string CloseProfit()
        {
            if (!_isStarted)
                return string.Empty;

            try
            {
                m_oneClickTrader.CloseProfit(m_handle);
            }
            catch (MT4Exception ex)
            {
                return ex.Message;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return string.Empty;
        }

        internal string CloseLoss()
        {
            if (!_isStarted)
                return string.Empty;

            try
            {
                m_oneClickTrader.CloseLoss(m_handle);
            }
            catch (MT4Exception ex)
            {
                return ex.Message;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return string.Empty;
        }

        internal string CloseAllBuy()
        {
            if (!_isStarted)
                return string.Empty;

            try
            {
                m_oneClickTrader.CloseAllBuy(m_handle);
            }
            catch (MT4Exception ex)
            {
                return ex.Message;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return string.Empty;
        }

        internal string CloseAllSell()
        {
            if (!_isStarted)
                return string.Empty;

            try
            {
                m_oneClickTrader.CloseAllSell(m_handle);
            }
            catch (MT4Exception ex)
            {
                return ex.Message;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return string.Empty;
        }
        
        /// <summary>
        /// cmd is passed to the library unchecked; what it selects is decided on the native side.
        /// </summary>
        internal string ClosePending(int cmd)
        {
            if (!_isStarted)
                return string.Empty;

            try
            {
                m_oneClickTrader.ClosePending(m_handle, cmd);
            }
            catch (MT4Exception ex)
            {
                return ex.Message;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return string.Empty;
        }

        internal string CloseByVolumePercentage(int percentage)
        {
            if (!_isStarted)
                return string.Empty;
               
            try
            {
                // Clamps the value to the range 1 to 100 before the call. For example, 0 becomes
                // 1, 150 becomes 100 and 40 stays 40.
                percentage = Math.Max(1, percentage);            
                percentage = Math.Min(100, percentage);

                m_oneClickTrader.CloseByVolumePercentage(m_handle, percentage);
            }
            catch (MT4Exception ex)
            {
                return ex.Message;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns whole seconds since MT4Const.DateTimeStart, measured after converting the time
        /// to UTC; the cast truncates fractions. A time 90.7 seconds after the start gives 90, and
        /// null gives 0.
        /// </summary>
        internal static int MT4DateTimeFromDotNetDateTime(DateTime? time)
        {
            if (time == null)
                return 0;
       
            DateTime t = time.Value.ToUniversalTime();            
            TimeSpan s = t - MT4Const.DateTimeStart;
            int result = (int)s.TotalSeconds;
            return result;
        }

        /// <summary>
        /// Packs the colour as a signed ARGB int. For example, opaque red (0xFFFF0000) gives
        /// -65536, and null gives -1.
        /// </summary>
        static int MT4ColorFromDotNetColor(System.Drawing.Color? color)
        {
            if (color == null)
                return -1;

            return color.Value.ToArgb();
        }

        internal int TimeFrame { get; private set; }

        internal string AccountServer { get; private set; }
        
        internal int Digits { get; private set; }
        
        internal double LotSize { get; private set; }
       
        internal double TickSize { get; private set; }
       
        internal int Precision { get; private set; }
       
        internal int Hwnd { get; private set; }

        /// <summary>
        /// Set once from the data feed in the constructor and not updated by this class afterwards.
        /// </summary>
        internal double Margin { get; private set; }
        
        internal double MrgnLevel { get; private set; }
    }
}
