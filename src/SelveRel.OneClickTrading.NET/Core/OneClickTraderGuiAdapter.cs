/*
 * Moves events from a trader and a version checker onto the UI thread of a hosting control, and
 * runs data-feed subscription changes under one lock. Each handler that carries data stores its
 * newest args in a private slot under the lock. It posts a raise only when that slot was empty.
 * The matching Raise method then takes and clears the slot on the UI thread, so a burst of events
 * between dispatches becomes one raised event with the latest args. Feed start and stop are posted
 * once per occurrence. Closing unsubscribes the hosted chart's symbol, detaches handlers, raises
 * synchronously and then drops the dispatcher.
 */
using System;
using System.Windows;
using SelveRel.Extended;
using SelveRel.Extended.Events;
using SelveRel.OneClickTrading.NET.ChartModel;
using SelveRel.OneClickTrading.NET.Core.Settings;
using SelveRel.OneClickTrading.NET.WpfBlackSkin;

namespace SelveRel.OneClickTrading.NET.Core
{
    internal class OneClickTraderGuiAdapter
    {
        /// <summary>
        /// Guards the pending-args slots, and serialises calls into DataFeedBuilder from any
        /// thread.
        /// </summary>
        private readonly object m_synchronizer = new object();
        /// <summary>
        /// Marshals raises to the UI thread and supplies the chart model used when closing; it is
        /// set to null once Closing has been raised.
        /// </summary>
        private wpfHosterCtrl m_dispatcher;
        internal event EventHandler MetaAdviserIsStarted;
        internal event TickHandler Tick;
        internal event EventHandler<MetaSymbolInfoEventArgs> MetaSymbolInfo;
        internal event EventHandler Closing;
        internal event EventHandler<MarginInfoEventArgs> MarginInfo;
        internal event EventHandler<SwapCurrencyRateEventArgs> SwapRateInfo;
        internal event Action FeedStarted;
        internal event Action FeedStopped;
        internal event EventHandler<NewVersionInfoEventArgs> NewVersionInfo;

        /// <summary>
        /// Pending-args slots, one per event: null means no raise is queued, and non-null means a
        /// raise is posted and will deliver whatever value is here when it runs.
        /// </summary>
        private EventArgs m_metaAdviserIsStarted;
        private TickEventArgs m_tick;
        private MetaSymbolInfoEventArgs m_metaSymbolInfo;
        private EventArgs m_closing;
        private MarginInfoEventArgs m_marginInfo;
        private SwapCurrencyRateEventArgs m_swapRateInfo;
        private NewVersionInfoEventArgs m_newVersionInfo;
        internal OneClickTrader Trader { get; private set; }

        /// <summary>
        /// Handlers are attached here, so events can be queued before callers subscribe to this
        /// adapter. A raise clears its slot even when nobody listens, so such early args are lost.
        /// </summary>
        internal OneClickTraderGuiAdapter(OneClickTrader trader, wpfHosterCtrl dispatcher)
        {
            if (trader == null)
                throw new ArgumentNullException("trader");

            if (dispatcher == null)
                throw new ArgumentNullException("dispatcher");

            Trader = trader;
            m_dispatcher = dispatcher;
            trader.Closing += OnClosing;
            trader.MarginCalculated += OnMarginCalculated;
            trader.SwapCurrencyRateCalculated += OnSwapCurrencyRateCalculated;
            trader.FeedStarted += OnFeedStarted;
            trader.FeedStopped += OnFeedStopped;
            trader.Tick += OnTick;
            trader.MetaSymbolInfo += OnMetaSymbolInfo;
            trader.MetaAdviserIsStarted += OnMetaAdviserIsStarted;

            // The static event keeps a reference to this adapter until OnClosing removes it.
            VersionChecker.VersionInfoReceived += VersionCheckerOnVersionInfoReceived;
        }

        #region Changing subscription depth
        internal void ChangeSubscriptionDepth(bool l2Required, string symbol, int oldDepth, int newDepth, bool isDemo, ConnectionType connType)
        {
            lock (m_synchronizer)
            {
                DataFeedBuilder.ChangeSubscriptionDepth(l2Required, symbol, oldDepth, newDepth, isDemo, connType);
            }
        }

        internal void UnSubscribeOnSymbol(bool l2Required, string symbol, int depth, bool isDemo, ConnectionType connType)
        {
            lock (m_synchronizer)
            {
                DataFeedBuilder.UnSubscribeOnSymbol(l2Required, symbol, depth, isDemo, connType);
            }
        }

        internal void SubscribeOnSymbol(ChartDataModel dm)
        {
            lock (m_synchronizer)
            {
                // All subscription parameters come from the chart model, so dm must not be null.
                DataFeedBuilder.SubscribeOnSymbol(dm.L2Required, dm.SymbolPlusPostfix, dm.MarketDepth, dm.IsDemo, dm.IsServerAllowed, dm.ConnType);
            }
        }
        #endregion

        #region Events
        private void OnMarginCalculated(object sender, MarginInfoEventArgs e)
        {
            lock (m_synchronizer)
            {
                if (!CanDispatch())
                    return;

                // Only the transition from empty to filled posts a raise; later calls just
                // overwrite the slot. Assigning after BeginInvoke is fine because the raise has to
                // take the same lock before it reads.
                if (m_marginInfo == null)
                    BeginInvoke(RaiseMarginCalculated);

                m_marginInfo = e;
            }
        }

        private void OnSwapCurrencyRateCalculated(object sender, SwapCurrencyRateEventArgs e)
        {
            lock (m_synchronizer)
            {
                if (!CanDispatch())
                    return;

                if (m_swapRateInfo == null)
                    BeginInvoke(RaiseSwapCurrencyRateCalculated);

                m_swapRateInfo = e;
            }
        }

        private void OnFeedStarted()
        {
            lock (m_synchronizer)
            {
                // These handlers skip the slot and the CanDispatch check: every start or stop
                // posts its own raise, and BeginInvoke drops it when no handle exists.
                BeginInvoke(RaiseFeedStarted);
            }
        }

        private void OnFeedStopped()
        {
            lock (m_synchronizer)
            {
                BeginInvoke(RaiseFeedStopped);
            }
        }

        private void OnMetaAdviserIsStarted(object sender, EventArgs e)
        {
            lock (m_synchronizer)
            {
                if (!CanDispatch())
                    return;

                if (m_metaAdviserIsStarted == null)
                    BeginInvoke(RaiseMetaAdviserIsStarted);

                m_metaAdviserIsStarted = e;
            }
        }

        private void OnMetaSymbolInfo(object sender, MetaSymbolInfoEventArgs e)
        {
            lock (m_synchronizer)
            {
                if (!CanDispatch())
                    return;

                if (m_metaSymbolInfo == null)
                    BeginInvoke(RaiseMetaSymolInfo);

                m_metaSymbolInfo = e;
            }
        }

        private void OnTick(object sender, TickEventArgs e)
        {
            lock (m_synchronizer)
            {
                if (!CanDispatch())
                    return;

                // Example: ticks A, B and C arrive before the UI thread runs RaiseTick. A finds
                // the slot empty and posts, while B and C only replace it, so subscribers receive
                // C once. The next tick posts again.
                if (m_tick == null)
                    BeginInvoke(RaiseTick);

                m_tick = e;
            }
        }

        private void OnClosing(object sender, EventArgs e)
        {
            // UnSubscribeOnSymbol takes the lock itself, so this runs outside it, using the chart
            // model currently held by the control.
            if (m_dispatcher != null && m_dispatcher._dm != null)
            {
                UnSubscribeOnSymbol(m_dispatcher._dm.L2Required, m_dispatcher._dm.SymbolPlusPostfix, m_dispatcher._dm.MarketDepth, m_dispatcher._dm.IsDemo, m_dispatcher._dm.ConnType);
            }

            VersionChecker.VersionInfoReceived -= VersionCheckerOnVersionInfoReceived;
            Trader.MetaAdviserIsStarted -= OnMetaAdviserIsStarted;
            Trader.MetaSymbolInfo -= OnMetaSymbolInfo;
            Trader.Tick -= OnTick;
            Trader.MarginCalculated -= OnMarginCalculated;
            Trader.FeedStarted -= OnFeedStarted;
            Trader.FeedStopped -= OnFeedStopped;
            Trader.Closing -= OnClosing;

            // Stored for RaiseClosing to pick up, as with the other slots, but it is read by a
            // synchronous call rather than a posted one.
            m_closing = e;
            // Unlike the other events, Invoke blocks until RaiseClosing has run on the UI thread.
            // If no handle exists, nothing is raised.
            Invoke(RaiseClosing);
        }

        private void VersionCheckerOnVersionInfoReceived(object sender, NewVersionInfoEventArgs e)
        {
            lock (m_synchronizer)
            {
                if (!CanDispatch())
                    return;

                if (m_newVersionInfo == null)
                    BeginInvoke(RaiseNewVersionInfo);

                m_newVersionInfo = e;
            }
        }

        // Dispatcher
        private bool CanDispatch()
        {
            // A control can marshal calls only after its window handle exists.
            return m_dispatcher != null && m_dispatcher.IsHandleCreated;
        }

        private void BeginInvoke(Action handler)
        {
            // Without a created window handle the control cannot marshal calls, so the event is
            // dropped. The coalescing handlers check this first and leave their slot empty.
            if (CanDispatch())
                m_dispatcher.BeginInvoke(handler);
        }

        private void Invoke(Action handler)
        {
            if (CanDispatch())
                m_dispatcher.Invoke(handler);
        }

        private void RaiseMetaAdviserIsStarted()
        {
            // Take-and-clear happens under the lock, and the handlers run outside it. A slow
            // subscriber therefore does not block threads that are delivering new args, and
            // arrivals after the clear post a fresh raise.
            EventArgs e = null;
            lock (m_synchronizer)
            {
                e = m_metaAdviserIsStarted;
                m_metaAdviserIsStarted = null;
            }

            // Copying the delegate to a local first means a subscriber removed after the null
            // check cannot cause a null call.
            var handler = MetaAdviserIsStarted;
            if (handler != null)
                handler(this, e);
        }

        private void RaiseTick()
        {
            TickEventArgs e = null;
            lock (m_synchronizer)
            {
                e = m_tick;
                m_tick = null;
            }

            var handler = Tick;
            if (handler != null)
                handler(this, e);
        }

        private void RaiseMetaSymolInfo()
        {
            MetaSymbolInfoEventArgs e = null;
            lock (m_synchronizer)
            {
                e = m_metaSymbolInfo;
                m_metaSymbolInfo = null;
            }

            var handler = MetaSymbolInfo;
            if (handler != null)
                handler(this, e);
        }

        private void RaiseMarginCalculated()
        {
            MarginInfoEventArgs e = null;
            lock (m_synchronizer)
            {
                e = m_marginInfo;
                m_marginInfo = null;
            }

            var handler = MarginInfo;
            if (handler != null)
                handler(this, e);
        }

        private void RaiseSwapCurrencyRateCalculated()
        {
            SwapCurrencyRateEventArgs e = null;
            lock (m_synchronizer)
            {
                e = m_swapRateInfo;
                m_swapRateInfo = null;
            }

            var handler = SwapRateInfo;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// No args to coalesce, so this only forwards the notification.
        /// </summary>
        private void RaiseFeedStarted()
        {
            var handler = FeedStarted;
            if (handler != null)
                handler();
        }

        private void RaiseFeedStopped()
        {
            var handler = FeedStopped;
            if (handler != null)
                handler();
        }

        private void RaiseClosing()
        {
            EventArgs e = null;
            lock (m_synchronizer)
            {
                e = m_closing;
                m_closing = null;
            }

            var handler = Closing;
            if (handler != null)
                handler(this, e);
            // Cleared after subscribers return. From then on CanDispatch is false, so any event
            // still arriving, and any posted raise, is dropped.
            m_dispatcher = null;
        }

        private void RaiseNewVersionInfo()
        {
            NewVersionInfoEventArgs e = null;
            lock (m_synchronizer)
            {
                e = m_newVersionInfo;
                m_newVersionInfo = null;
            }

            var handler = NewVersionInfo;
            if (handler != null)
                handler(this, e);
        }
        #endregion
    }
}
