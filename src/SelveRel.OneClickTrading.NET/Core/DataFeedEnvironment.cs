/*
 * Wraps one DataFeed connection and turns its events into margin figures. Reconnect creates the
 * feed or restarts it. The feed's logon, logout, symbol and tick events then fill a shared symbol
 * table and an FdkCalcEnvironment. Each tick, symbol batch or order update recalculates margin,
 * and MarginCalculated is raised only when margin or margin level changes. Callers register
 * (symbol, depth) pairs, and the server is asked for the largest registered depth per symbol,
 * while the other known symbols are subscribed at depth 1 for pricing. Init should run before any
 * margin call, because it creates the calculator account that UpdateOrders reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using SelveRel.Extended;
using SelveRel.Extended.Events;
using SelveRel.OneClickTrading.NET.Core.LogWriter;
using SelveRel.OneClickTrading.NET.Core.Settings;

namespace SelveRel.OneClickTrading.NET.Core
{
    internal class DataFeedEnvironment
    {
        #region Properties
        /// <summary>
        /// Created once by Reconnect and then kept; a restart calls Initialize on this same object,
        /// so the handlers attached at creation stay attached and _quotes keeps pointing at it.
        /// </summary>
        internal DataFeed Instance { get; private set; }

        /// <summary>
        /// Set by Init and compared against the feed's symbol names in Instance_SymbolInfo to
        /// choose how symbol names are transformed.
        /// </summary>
        internal string MetaSymbolPlusPostfix { get; set; }
        #endregion

        internal event EventHandler<MarginInfoEventArgs> MarginCalculated;
        internal event EventHandler<SwapCurrencyRateEventArgs> SwapCurrencyRateCalculated;
        internal event Action FeedStopped;
        internal event Action FeedStarted;
        #region Fields
        /// <summary>
        /// Receives the symbols, ticks, account and orders; Calc1MarginNew reads margin back from
        /// it.
        /// </summary>
        readonly FdkCalcEnvironment _fdkCalc = new FdkCalcEnvironment();

        /// <summary>
        /// Holds one entry per caller request as (meta symbol name, depth); duplicates are allowed
        /// and a symbol's effective depth is the maximum over its entries, e.g. (X,1) and (X,5)
        /// give depth 5.
        /// </summary>
        private List<KeyValuePair<string, int>> m_SubscribedSymbols = new List<KeyValuePair<string, int>>();
        /// <summary>
        /// Static, so all instances share this lock; it guards the subscription list, _Symbols and
        /// _swapRateStorage, and because Monitor is reentrant the nested locking in helpers called
        /// under it does not deadlock.
        /// </summary>
        private static object m_synchronizer = new object();

        /// <summary>
        /// Keyed by feed symbol name; entries are added from SymbolInfo events only when absent and
        /// the table is cleared on logout.
        /// </summary>
        public Dictionary<string, Symbol> _Symbols = new Dictionary<string, Symbol>();

        private FixConnectionStringBuilder _builder;
        private string _symbolPostfix;
        /// <summary>
        /// Built right after the first Start; CalcSwapCurrencyRate returns early while it is null.
        /// </summary>
        private QuoteStorage _quotes;
        /// <summary>
        /// Caches swap rates per symbol; an entry is dropped when that symbol's subscription
        /// changes and the whole cache is cleared on logout.
        /// </summary>
        private Dictionary<string, SwapCurrencyRateEventArgs> _swapRateStorage = new Dictionary<string, SwapCurrencyRateEventArgs>();

        /// <summary>
        /// True between Logon and Logout; server subscription calls from the subscribe methods are
        /// skipped while it is false, and OnLogon replays them later.
        /// </summary>
        private bool _isInstanceConnected = false;

        /// <summary>
        /// Last order snapshot; CalculateMargin compares against it to skip repeats, and its Equity
        /// feeds the margin level.
        /// </summary>
        private OrdersInfo _ordersInfo = new OrdersInfo();
        #endregion

        #region Init&Reconnect
        /// <summary>
        /// Resets the cached margin values and the order snapshot, and replaces the calculator
        /// account with one for this account number.
        /// </summary>
        internal void Init(Parameters parameters, OneClickTraderBase tradingProps)
        {
            Margin = 0.0;
            MrgnLevel = 0.0;
            MetaSymbolPlusPostfix = tradingProps.SymbolPlusPostfix;
            _ordersInfo.Clear();
            _fdkCalc.UpdateAccount(parameters);
        }

        /// <summary>
        /// Returns true only when a feed already exists with equal connection settings and postfix;
        /// first creation, a restart and any swallowed exception all return false.
        /// </summary>
        internal bool Reconnect(FixConnectionStringBuilder builder, string symbolPostfix)
        {
            bool retval = false;
            // This sets the log directory on the caller's builder itself, before it is stored or
            // compared.
            builder.FixLogDirectory = Settings.ConfigurationLoader.IsWriteFIXLogs ?
                                LogFileWriter.LogFdkDir : string.Empty;
            try
            {
                if (Instance == null)
                {
                    // Kept so later calls can compare against it and so log lines can show address
                    // and login.
                    _builder = builder;
                    _symbolPostfix = symbolPostfix;
                    if (builder != null)
                    {
                        Instance = new DataFeed(builder.ToString());

                        // Handlers are attached before Start so events raised once the feed runs
                        // reach this object.
                        Instance.Logon += OnLogon;
                        Instance.Logout += OnLogout;
                        Instance.SymbolInfo += this.Instance_SymbolInfo;
                        Instance.Tick += this.OnTick;

                        LogFileWriter.WriteToLog(string.Format("Start Feed. Address = {0}, Login = {1}", _builder.Address, _builder.Username));
                        Instance.Start();

                        _quotes = new QuoteStorage(Instance);
                    }
                }
                // Перезапускаем, если сменили настройки Фида после коннекта
                else if (!Configuration.IsConnectionsEquals(
                            FdkConverter.ToClientFixConnectionSB(_builder),
                            FdkConverter.ToClientFixConnectionSB(builder),
                            _symbolPostfix,
                            symbolPostfix))
                {
                    LogFileWriter.WriteToLog(string.Format("Stop Feed. Address = {0}, Login = {1}", _builder.Address, _builder.Username));
                    // The new settings are stored before the restart so later comparisons and log
                    // lines use them.
                    _builder = builder;
                    _symbolPostfix = symbolPostfix;
                    Instance.Stop();
                    Thread.Sleep(300);
                    if (builder != null)
                    {
                        // Reinitializes the existing object instead of creating a new one, so no
                        // handlers need reattaching.
                        Instance.Initialize(builder.ToString());
                        LogFileWriter.WriteToLog(string.Format("Start Feed. Address = {0}, Login = {1}", _builder.Address, _builder.Username));
                        Instance.Start();
                    }
                }
                else
                {
                    retval = true;
                }
            }
            catch { }
            return retval;
        }

        /// <summary>
        /// Marks the feed connected, raises FeedStarted, then replays every stored entry on the
        /// sending feed at its symbol's maximum depth. Entries go from last to first, so a symbol
        /// with several entries is sent once per entry with the same depth. A failed subscription
        /// is skipped so the rest still go out.
        /// </summary>
        private void OnLogon(object sender, LogonEventArgs e)
        {
            _isInstanceConnected = true;

            try
            {
                LogFileWriter.WriteToLog(string.Format("Feed Connected. Address = {0}, Login = {1}", _builder.Address, _builder.Username));
                if (FeedStarted != null)
                {
                    this.FeedStarted();
                }

                DataFeed df = (DataFeed)sender;
                lock (m_synchronizer)
                {
                    for (int i = m_SubscribedSymbols.Count - 1; i >= 0; i--)
                    {
                        KeyValuePair<string, int> kvp = m_SubscribedSymbols[i];
                        int d = GetMaxDepthBymetaSymb(kvp.Key);
                        try
                        {
                            df.Server.SubscribeToQuotes(new[] { kvp.Key }, d);
                        }
                        catch (Exception) { }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Marks the feed disconnected and drops symbol and swap data that belong to the old
        /// session; m_SubscribedSymbols is kept on purpose so OnLogon can replay it.
        /// </summary>
        private void OnLogout(object sender, LogoutEventArgs e)
        {
            _isInstanceConnected = false;

            LogFileWriter.WriteToLog(string.Format("Feed Disconnected. Address = {0}, Login = {1}, Reason = {2}, Message = {3}",
                        _builder.Address, _builder.Username, e.Reason, e.Text));
            if (FeedStopped != null)
            {
                this.FeedStopped();
            }
            lock (m_synchronizer)
            {
                _Symbols.Clear();
                _swapRateStorage.Clear();
            }
        }

        /// <summary>
        /// Chooses one name transform for the whole batch and adds only new symbols. It then
        /// rebuilds the calculator from the full table outside the lock, subscribes unrequested
        /// symbols at depth 1 and recalculates margin.
        /// </summary>
        private void Instance_SymbolInfo(object sender, SymbolInfoEventArgs e)
        {
            TransformSymbolNameEnum transform;
            lock (m_synchronizer)
            {
                transform = DefineIsNeedToTransformSymbolNames(MetaSymbolPlusPostfix, e.Information);

                foreach (SymbolInfo si in e.Information)
                {
                    if (!_Symbols.ContainsKey(si.Name))
                    {
                        _Symbols.Add(si.Name,
                            SelveRel.OneClickTrading.NET.Core.Settings.FdkConverter.ToClientSymbol(si, transform));
                    }
                }
            }
            // AddSymbols also clears the calculator's prices, so the margin calculated just after
            // is 0 until new ticks arrive.
            _fdkCalc.AddSymbols(_Symbols);
            // Subcribe on all symbols to calculate margin
            SubscribeToAllSymbolsWithDepth1();
            Calc1MarginNew();
        }

        #endregion

        #region Public/Private methods

        /// <summary>
        /// Stores the tick under its meta symbol name, then recalculates margin on every tick.
        /// </summary>
        private void OnTick(object sender, TickEventArgs tick)
        {
            _fdkCalc.AddTick(_Symbols, tick);
            Calc1MarginNew();
        }

        /// <summary>
        /// Adds an entry and sends a subscription only when the symbol's maximum depth changes to a
        /// positive value. Example: with (X,1) stored, adding (X,5) moves the maximum from 1 to 5
        /// and sends depth 5, while adding (X,1) again leaves 5 and sends nothing. A symbol with no
        /// entries has maximum -1, and a depth of 0 or less sends nothing.
        /// </summary>
        internal void SubscribeOnSymbol(string symbol, int depth)
        {
            if (Instance == null)
            {
                return;
            }

            try
            {
                lock (m_synchronizer)
                {
                    int oldmaxdepth = GetMaxDepthBymetaSymb(symbol);
                    m_SubscribedSymbols.Add(new KeyValuePair<string, int>(symbol, depth));
                    int newmaxDepth = GetMaxDepthBymetaSymb(symbol);
                    if (newmaxDepth > 0 && newmaxDepth != oldmaxdepth && _isInstanceConnected)
                    {
                       try
                        {
                            // The server is addressed by feed name; if no symbol has this meta
                            // name, the given name is used unchanged.
                            string datafeedsymbname = Get_DataFeedSymbolName_By_MetaSymbolName(symbol);
                            Instance.Server.SubscribeToQuotes(new[] { datafeedsymbname }, newmaxDepth);
                        }
                        catch (Exception) { }
                    }
                    // Dropping the cached rate makes the next CalcSwapCurrencyRate compute it
                    // again.
                    _swapRateStorage.Remove(symbol);
                    // Subscribe for all symbols with DOM by min. depth
                    if (m_SubscribedSymbols.Count == 1)
                    {
                        SubscribeToAllSymbolsWithDepth1();
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Removes one matching (symbol, depth) entry. If entries remain and the maximum changed,
        /// it resubscribes at the new maximum, e.g. (X,1),(X,5) minus (X,5) resubscribes at 1. With
        /// no entries left, the symbol drops back to depth 1 instead of being unsubscribed. When
        /// the whole list empties, every known symbol is unsubscribed.
        /// </summary>
        internal void UnSubscribeOnSymbol(string symbol, int depth)
        {
            if (Instance == null)
            {
                return;
            }

            try
            {
                lock (m_synchronizer)
                {
                    int oldmaxdepth = GetMaxDepthBymetaSymb(symbol);
                    foreach (var item in m_SubscribedSymbols)
                    {
                        if (item.Key == symbol && item.Value == depth)
                        {
                            // Removing during foreach is allowed here only because break follows
                            // at once, before the enumerator moves again.
                            m_SubscribedSymbols.Remove(item);
                            break;
                        }
                    }

                    int newmaxDepth = GetMaxDepthBymetaSymb(symbol);
                    if (newmaxDepth > 0)
                    {
                        if (newmaxDepth != oldmaxdepth && _isInstanceConnected)
                        {
                            try
                            {
                                string datafeedsymbname = Get_DataFeedSymbolName_By_MetaSymbolName(symbol);
                                Instance.Server.SubscribeToQuotes(new[] { datafeedsymbname }, newmaxDepth);
                            }
                            catch (Exception) { }
                        }

                    }
                    else
                    {
                        if (_isInstanceConnected)
                        {
                            try
                            {
                                string datafeedsymbname = Get_DataFeedSymbolName_By_MetaSymbolName(symbol);
                                Instance.Server.SubscribeToQuotes(new[] { datafeedsymbname }, 1);
                            }
                            catch (Exception) { }
                        }
                    }
                    _swapRateStorage.Remove(symbol);
                    if (m_SubscribedSymbols.Count == 0)
                    {
                        UnsubscribeOfAllSymbols();
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Swaps one (symbol, oldDepth) entry for (symbol, newDepth) and does nothing if no such
        /// entry exists. Example: (X,5) to (X,10) moves the maximum from 5 to 10 and subscribes at
        /// 10; if another (X,10) was already stored, the maximum stays 10 and nothing is sent.
        /// </summary>
        internal void ChangeSubscriptionDepth(string symbol, int oldDepth, int newDepth)
        {
            if (Instance == null)
            {
                return;
            }

            try
            {
                lock (m_synchronizer)
                {
                    int oldmaxdepth = GetMaxDepthBymetaSymb(symbol);
                    bool removed = false;
                    foreach (var item in m_SubscribedSymbols)
                    {
                        if (item.Key == symbol && item.Value == oldDepth)
                        {
                            m_SubscribedSymbols.Remove(item);
                            removed = true;
                            break;
                        }
                    }

                    if (!removed)
                    {
                        // Returning here still releases the lock, since lock exits in a finally.
                        return;
                    }

                    m_SubscribedSymbols.Add(new KeyValuePair<string, int>(symbol, newDepth));
                    int newmaxDepth = GetMaxDepthBymetaSymb(symbol);
                    if (newmaxDepth > 0)
                    {
                        if (newmaxDepth != oldmaxdepth && _isInstanceConnected)
                        {
                            try
                            {
                                string datafeedsymbname = Get_DataFeedSymbolName_By_MetaSymbolName(symbol);
                                Instance.Server.SubscribeToQuotes(new[] {datafeedsymbname}, newmaxDepth);
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns -1 when the symbol has no entries, and callers read that as not requested;
        /// callers hold m_synchronizer while it iterates the list.
        /// </summary>
        private int GetMaxDepthBymetaSymb(string metaSymb)
        {
            int maxDepth = -1;
            if (m_SubscribedSymbols != null)
            {
                foreach (KeyValuePair<string, int> pair in m_SubscribedSymbols)
                {
                    if (pair.Key == metaSymb)
                    {
                        maxDepth = Math.Max(maxDepth, pair.Value);
                    }
                }
            }
            return maxDepth;
        }

        /// <summary>
        /// Sends one request for all unrequested symbols; the checks before the lock read _Symbols
        /// and the flag unlocked.
        /// </summary>
        private void SubscribeToAllSymbolsWithDepth1()
        {
            if (_Symbols == null || _Symbols.Count < 1 || !_isInstanceConnected)
                return;
            lock (m_synchronizer)
            {
                List<string> symbolsToSubscribe = GetSymbolsToSubscribeWithDepth1();
                if (symbolsToSubscribe.Count > 0)
                {
                    try
                    {
                        Instance.Server.SubscribeToQuotes(symbolsToSubscribe, 1);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Unsubscribes every symbol in the table by feed name, including any that were requested
        /// at depth 1 only for pricing.
        /// </summary>
        private void UnsubscribeOfAllSymbols()
        {
            if (_Symbols == null || _Symbols.Count < 1 || !_isInstanceConnected)
                return;

            List<string> allSymbols;
            lock (m_synchronizer)
            {
                allSymbols = _Symbols.Select(symbol => symbol.Key).ToList();
                try
                {
                    Instance.Server.UnsubscribeQuotes(allSymbols);
                }
                catch (Exception) { }
            }
        }

        private List<string> GetSymbolsToSubscribeWithDepth1()
        {
            // return all symbols in _Symbols without symbols in m_subscribedSymbols
            List<string> retval = new List<string>();
            StringBuilder log1 = new StringBuilder();
            StringBuilder log2 = new StringBuilder();
            lock (m_synchronizer)
            {
                // Matching uses MetaSymbolName, but the feed key is returned because the server is
                // subscribed by feed name.
                foreach (KeyValuePair<string, Symbol> symbInfo in _Symbols)
                {
                    bool symWasFound = false;
                    foreach (var pair in m_SubscribedSymbols)
                    {
                        if (symbInfo.Value.MetaSymbolName == pair.Key)
                        {
                            symWasFound = true;
                            break;
                        }
                    }
                    if (!symWasFound)
                    {
                        retval.Add(symbInfo.Key);
                        log1.Append(string.Format(" {0}", symbInfo.Key));
                    }
                    else
                    {
                        log2.Append(string.Format(" {0}", symbInfo.Key));
                    }
                }
            }
            return retval;
        }
        #endregion

        /// <summary>
        /// Skips work when the order snapshot equals the last one; otherwise it reloads the orders
        /// into the calculator and recalculates.
        /// </summary>
        internal void CalculateMargin(MetaOrdersInfoEventArgs e, string symbolPostfix)
        {
            if (_ordersInfo.Equals(e))
            {
                return;
            }
            _ordersInfo.Init(e, symbolPostfix);
            _fdkCalc.UpdateOrders(_ordersInfo, symbolPostfix);
            Calc1MarginNew();
        }

        /// <summary>
        /// Always reloads and recalculates, with no equality shortcut; while disconnected it
        /// returns the last stored Margin unchanged.
        /// </summary>
        internal double CalculateMarginRightAway(MetaOrdersInfoEventArgs e, string symbolPostfix)
        {
            _ordersInfo.Init(e, symbolPostfix);
            _fdkCalc.UpdateOrders(_ordersInfo, symbolPostfix);
            return Calc1MarginNew();
        }

        internal double Margin { get; private set; }

        internal double MrgnLevel { get; private set; }

        /// <summary>
        /// Takes margin from the calculator but recomputes the margin level from that margin and
        /// the snapshot's equity. It stores both and raises MarginCalculated only if either value
        /// differs from the stored one. It returns Margin even when disconnected, when nothing is
        /// recalculated.
        /// </summary>
        private double Calc1MarginNew()
        {
            if (_isInstanceConnected)
            {
            
                double margin;
                double mrgnLevel;
                _fdkCalc.CalcMargin(out margin, out mrgnLevel);
                mrgnLevel = MarginCalc.CalcMarginLevel(margin, _ordersInfo.Equity);
                if (Margin != margin || MrgnLevel != mrgnLevel)
                {
                    Margin = margin;
                    MrgnLevel = mrgnLevel;
                    if (MarginCalculated != null)
                    {
                        MarginCalculated(this, new MarginInfoEventArgs(Margin, MrgnLevel));
                    }
                }
            }
            return Margin;
        }

        /// <summary>
        /// Rates are computed for one second before today's midnight, converted to the MT4 integer
        /// time. A cached entry is recomputed when its date differs or either rate is 0. The event
        /// is raised on every call, including with cached values, while the lock is still held.
        /// </summary>
        internal void CalcSwapCurrencyRate(string symbol, string symbolPostfix, MetaSymbolInfoEventArgs e)
        {
            if (_Symbols == null || _Symbols.Count < 1 || _quotes == null)
            {
                return;
            }
            // Example: if today is day D, time becomes D-1 at 23:59:59.
            DateTime time = DateTime.Today - TimeSpan.FromSeconds(1);
            int intDate = OneClickTrader.MT4DateTimeFromDotNetDateTime(time); 

            lock (m_synchronizer)
            {
                if (!_swapRateStorage.ContainsKey(symbol))
                {
                    _swapRateStorage.Add(symbol, new SwapCurrencyRateEventArgs());
                }

                if (_swapRateStorage[symbol].ITime != intDate || _swapRateStorage[symbol].BuyRate == 0 || _swapRateStorage[symbol].SelltRate == 0)
                {
                    double buyRate = OrdersInfo.GetQuoteAccountCurrencyRate(symbol, symbolPostfix, e.AccCurrency, intDate, time, _Symbols, _quotes);
                    double sellRate = OrdersInfo.GetQuoteAccountCurrencyRate(symbol, symbolPostfix, e.AccCurrency, intDate, time, _Symbols, _quotes);
                    _swapRateStorage[symbol] = new SwapCurrencyRateEventArgs(
                        buyRate, sellRate, intDate, time, symbol);
                }

                if (SwapCurrencyRateCalculated != null)
                {
                    SwapCurrencyRateCalculated(this, _swapRateStorage[symbol]);
                }
            }
        }

        #region Symbol Names Transform

        /// <summary>
        /// Returns StayAsIs if a feed symbol equals the name exactly, and AddSlash if the name
        /// contains SplashSeparator and matches once that separator is removed. Any other case
        /// returns the RemoveSlash default.
        /// </summary>
        private static TransformSymbolNameEnum DefineIsNeedToTransformSymbolNames(string metaSymbolPlusPostfix,
                                                                                    SymbolInfo[] dataFeedSymbols)
        {
            // This tricky routine uses to asure to work with different types of Symbol names transform
            TransformSymbolNameEnum retval = TransformSymbolNameEnum.RemoveSlash;

            if (dataFeedSymbols.Any(s => s.Name == metaSymbolPlusPostfix))
            {
                retval = TransformSymbolNameEnum.StayAsIs;
            }
            else
            {
                if (metaSymbolPlusPostfix.Contains(FdkConverter.SplashSeparator))
                {
                    string metaSymbName = metaSymbolPlusPostfix.Replace(FdkConverter.SplashSeparator, string.Empty);
                    if (dataFeedSymbols.Any(s => s.Name == metaSymbName))
                    {
                        retval = TransformSymbolNameEnum.AddSlash;
                    }
                }
            }
            return retval;
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Does a linear search returning the first matching feed name, or the input when none
        /// matches; its callers hold m_synchronizer.
        /// </summary>
        string Get_DataFeedSymbolName_By_MetaSymbolName(string metaSymbolName)
        {
            foreach (var val in _Symbols)
            {
                if (val.Value.MetaSymbolName == metaSymbolName)
                {
                    return val.Value.DataFeedSymbolName;
                }
            }
            return metaSymbolName;
        }

        #endregion
    }
}
