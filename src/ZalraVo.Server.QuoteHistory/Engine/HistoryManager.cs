/*
 * Keeps one SymbolHistory per symbol in a concurrent map and sends every append, sync, query and
 * file request to the history for the named symbol. The constructor builds all histories in
 * parallel. It then starts a one-shot timer that flushes every history and re-arms itself until
 * disposal. Append and StopAppend are serialized on updateLock. Adding, removing, renaming,
 * periodic flushing and disposal are serialized on disposeLock, and they stop taking effect once
 * the disposed flag is set. Unknown symbols and periodicity names are rejected with server faults,
 * and each query's duration is logged at debug level by a small disposable struct.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using ZalraVo.BusinessObjects;
using ZalraVo.BusinessObjects.Messaging;
using ZalraVo.Common.Business;
using ZalraVo.Common.Time;
using ZalraVo.Server.Monitoring;
using ZalraVo.Server.QuoteHistory.Caching;
using ZalraVo.Server.QuoteHistory.Store;
using ZalraVo.Common;

namespace ZalraVo.Server.QuoteHistory.Engine
{
    /// <summary>
    /// A single instance with multiple concurrency means one HistoryManager serves all WCF calls at
    /// once on many threads. Its two locks and the concurrent map are what keep shared state
    /// consistent.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple,
                     InstanceContextMode = InstanceContextMode.Single,
                     IncludeExceptionDetailInFaults = true)]
    public class HistoryManager : IHistory, IHistorySource, IFileHistorySource, IDisposable
    {
        /// <summary>
        /// Delay before the next flush. The timer is armed with a zero period, so it fires once and
        /// is re-armed only after a flush ends. Flushes therefore never overlap, and the interval
        /// is counted from the end of the previous flush.
        /// </summary>
        private static readonly TimeSpan flushInterval = TimeSpan.FromMinutes(1);

        private readonly IHistoryStore historyStore;
        private readonly bool saveTickLevel2History;
        private readonly IMonitoringService monitoringService;
        /// <summary>
        /// Maps each supported Periodicity's ToString() name back to its value, so request strings
        /// can be parsed. Matching uses the default comparer, so it is exact and case-sensitive.
        /// </summary>
        private readonly Dictionary<string, Periodicity> acronimToPeriodicity;
        private readonly Dictionary<Periodicity, TimeInterval> periodicityToStorageInterval;
        /// <summary>
        /// A concurrent map lets the query and sync paths look up histories without a lock. Changes
        /// to the set of symbols still happen under disposeLock.
        /// </summary>
        private readonly ConcurrentDictionary<string, SymbolHistory> symbolToHistory;
        /// <summary>
        /// Serializes Append and StopAppend across all symbols. It is exposed through UpdateLock so
        /// outside code can take the same lock.
        /// </summary>
        private readonly object updateLock;
        /// <summary>
        /// Guards the disposed flag, every add, remove or rename of a symbol, each per-history
        /// flush from the timer, and Dispose itself.
        /// </summary>
        private readonly object disposeLock;
        private bool disposed;
        private readonly Timer flushTimer;
        private readonly ILogger logger;
        private readonly IComponentState state;
        private readonly ICache cache;
        private readonly bool cacheFiles;
        private readonly bool flushOnDispose;

        public HistoryManager(IHistoryStore historyStore, ISet<string> symbols, IDictionary<Periodicity, TimeInterval> storageIntervalByPeriodicity, bool saveTickLevel2History, ICache cache, bool cacheFiles, bool flushOnDispose, IMonitoringService monitoringService, IMonitoringItem parentComponent)
        {
            this.historyStore = historyStore;
            this.saveTickLevel2History = saveTickLevel2History;
            this.monitoringService = monitoringService;

            logger = monitoringService.GetLogger<HistoryManager>();

            logger.Info(() => "Initializing history...");

            this.state = monitoringService.RegisterMonitoringState(parentComponent, "HistoryManager");
            this.state.ChangeState(StateCodes.Initializing, SeverityCodes.Info, "HistoryManager is created!");

            updateLock = new object();

            this.cache = cache;
            this.cacheFiles = cacheFiles;
            this.flushOnDispose = flushOnDispose;

            // Keys are the enum names of the configured periodicities. Only periodicities present
            // in storageIntervalByPeriodicity can be queried by name.
            acronimToPeriodicity = storageIntervalByPeriodicity.ToDictionary(item => item.Key.ToString(), item => item.Key);
            // Copied, so later changes to the caller's dictionary do not affect this manager or
            // the SymbolHistory instances that share this table.
            periodicityToStorageInterval = new Dictionary<Periodicity, TimeInterval>(storageIntervalByPeriodicity);
            symbolToHistory = new ConcurrentDictionary<string, SymbolHistory>();
            // Each symbol gets its own store from historyStore, and the histories are created
            // concurrently. An exception in any creation surfaces from the constructor as an
            // AggregateException, and no timer is started.
            Parallel.ForEach(symbols, symbol => symbolToHistory.TryAdd(symbol, new SymbolHistory(symbol, periodicityToStorageInterval, historyStore.CreateSymbolHistoryStore(symbol), saveTickLevel2History, cache, cacheFiles, monitoringService)));
            disposeLock = new object();
            disposed = false;

            logger.Info(() => "History initialization completed.");

            // The timer is created unarmed and armed only after every history exists, so the first
            // flush sees the full symbol set.
            flushTimer = new Timer(OnFlushTimerElapsed);
            flushTimer.Change(flushInterval, TimeSpan.Zero);

            this.state.ChangeState(StateCodes.Normal, SeverityCodes.Info, "HistoryManager is successfully initialized!");
        }

        public object UpdateLock { get { return updateLock; } }

        /// <summary>
        /// Returns the shared internal table built in the constructor. It is the same for every
        /// symbol.
        /// </summary>
        public IDictionary<Periodicity, TimeInterval> GetSupportedBarPeriodicities(string symbol)
        {
            return periodicityToStorageInterval;
        }

        public void Append(FeedTick tick)
        {
            logger.Debug(() => "Append() Smb=" + tick.Symbol + ", Id=" + tick.Id.ToString(true));
            // The lock is held across the lookup and the append. An unknown symbol throws
            // SymbolNotFoundFault from inside, and the lock is released as the exception leaves.
            lock (updateLock)
            {
                SymbolHistory symbolHistory = GetSymbolHistory(tick.Symbol);
                symbolHistory.Append(tick);
            }
        }

        public void StopAppend()
        {
            lock (updateLock)
            {
                // Runs under the same lock as Append, so no append can interleave while histories
                // are being stopped.
                foreach (SymbolHistory history in symbolToHistory.Values)
                    history.StopAppend();
            }

            logger.Debug(() => "Append stopped.");
        }

        /// <summary>
        /// No lock is taken here. Id assignment relies on SymbolHistory itself.
        /// </summary>
        public FeedTickId GetNextTickIdForAppending(string symbol, DateTime tickTime)
        {
            SymbolHistory symbolHistory = GetSymbolHistory(symbol);
            return symbolHistory.GetNextTickIdForAppending(tickTime);
        }

        public bool TicksAreSynchronized(IHistorySource syncSource, string symbol, bool includeLevel2, DateTime startTime, DateTime endTime, bool reloadMetadata)
        {
            SymbolHistory symbolHistory = GetSymbolHistory(symbol);
            return symbolHistory.TicksAreSynchronized(syncSource, includeLevel2, startTime, endTime, reloadMetadata);
        }

        public bool BarsAreSynchronized(IHistorySource syncSource, string symbol, Periodicity periodicity, FxPriceType priceType, DateTime startTime, DateTime endTime, bool reloadMetadata, HistorySyncProgressCallback onProgress)
        {
            SymbolHistory symbolHistory = GetSymbolHistory(symbol);
            return symbolHistory.BarsAreSynchronized(syncSource, periodicity, priceType, startTime, endTime, reloadMetadata);
        }

        public void Synchronize(IHistorySource syncSource, bool reloadMetadata, bool concurrentSymbolSync)
        {
            logger.Info(() => "History sync started.");
            // Symbols are processed in ordinal-independent sorted order by name, which makes
            // sequential sync order predictable.
            var histories = symbolToHistory.Values.OrderBy(x => x.Symbol).ToArray();
            if (!concurrentSymbolSync)
            {
                foreach (SymbolHistory history in histories)
                {
                    history.Synchronize(syncSource, reloadMetadata);
                }
            }
            else
            {
                // At most three symbols sync at the same time. A failure in any of them surfaces
                // as an AggregateException after the running ones finish.
                Parallel.ForEach(histories, new ParallelOptions() { MaxDegreeOfParallelism = 3 }, history => history.Synchronize(syncSource, reloadMetadata));
            }

            logger.Info(() => "History sync completed.");
        }

        public void SynchronizeSymbol(IHistorySource syncSource, string symbol, bool reloadMetadata)
        {
            SymbolHistory symbolHistory = GetSymbolHistory(symbol);
            symbolHistory.Synchronize(syncSource, reloadMetadata);
        }

        public void SynchronizeTicks(IHistorySource syncSource, string symbol, bool includeLevel2, DateTime startTime, DateTime endTime, bool loadMetadata, HistorySyncProgressCallback onProgress)
        {
            SymbolHistory symbolHistory = GetSymbolHistory(symbol);
            symbolHistory.SynchronizeTicks(syncSource, includeLevel2, startTime, endTime, loadMetadata, onProgress);
        }

        public void SynchronizeBars(IHistorySource syncSource, string symbol, Periodicity periodicity, FxPriceType priceType, DateTime startTime, DateTime endTime, bool loadMetadata, HistorySyncProgressCallback onProgress)
        {
            SymbolHistory symbolHistory = GetSymbolHistory(symbol);
            symbolHistory.SynchronizeBars(syncSource, periodicity, priceType, startTime, endTime, loadMetadata, onProgress);
        }

        public FeedTick GetLastTick(string symbol)
        {
            SymbolHistory symbolHistory = GetSymbolHistory(symbol);
            return symbolHistory.GetLastTick();
        }

        public MarketHistoryItemsReport<HistoryBar> QueryBarHistory(DateTime to, int maxBars, string symbol, string periodicity, FxPriceType quoteType)
        {
            // Because MethodLogger is disposed in a finally, the elapsed time is logged even when
            // the symbol or periodicity lookup throws. The message lambda runs only if debug
            // logging evaluates it.
            using (new MethodLogger(logger, () => string.Format("QueryBarHistory({0}, {1}, {2}, {3}, {4})", to.ToString("yyyy.MM.dd HH:mm:ss.fff"), maxBars.ToString(CultureInfo.InvariantCulture), symbol, periodicity, quoteType)))
            {
                SymbolHistory symbolHistory = GetSymbolHistory(symbol);
                Periodicity barPeriodicity = GetBarPeriodicity(periodicity);
                return symbolHistory.QueryBarHistory(to, maxBars, barPeriodicity, quoteType);
            }
        }

        public MarketHistoryItemsReport<TickValue> QueryTickHistory(DateTime to, int maxTicks, string symbol, bool includeLevel2)
        {
            using (new MethodLogger(logger, () => string.Format("QueryTickHistory({0}, {1}, {2}, {3})", to.ToString("yyyy.MM.dd HH:mm:ss.fff"), maxTicks.ToString(CultureInfo.InvariantCulture), symbol, includeLevel2)))
            {
                SymbolHistory symbolHistory = GetSymbolHistory(symbol);
                return symbolHistory.QueryTickHistory(to, maxTicks, includeLevel2);
            }
        }

        public MarketBarHistoryFileReport QueryBarHistoryFile(DateTime to, string symbol, string periodicity, FxPriceType quoteType)
        {
            using (new MethodLogger(logger, () => string.Format("QueryBarHistoryFile({0}, {1}, {2}, {3})", to.ToString("yyyy.MM.dd HH:mm:ss.fff"), symbol, periodicity, quoteType)))
            {
                SymbolHistory symbolHistory = GetSymbolHistory(symbol);
                Periodicity barPeriodicity = GetBarPeriodicity(periodicity);
                return symbolHistory.QueryBarHistoryFile(to, barPeriodicity, quoteType);
            }
        }

        public MarketHistoryFileReport QueryTickHistoryFile(DateTime to, string symbol, bool includeLevel2)
        {
            using (new MethodLogger(logger, () => string.Format("QueryTickHistoryFile({0}, {1}, {2})", to.ToString("yyyy.MM.dd HH:mm:ss.fff"), symbol, includeLevel2)))
            {
                SymbolHistory symbolHistory = GetSymbolHistory(symbol);
                return symbolHistory.QueryTickHistoryFile(to, includeLevel2);
            }
        }

        public MarketHistoryMetaFileReport QueryBarHistoryMetaFile(string symbol, string periodicity, FxPriceType quoteType)
        {
            using (new MethodLogger(logger, () => string.Format("QueryBarHistoryMetaFile({0}, {1}, {2})", symbol, periodicity, quoteType)))
            {
                SymbolHistory symbolHistory = GetSymbolHistory(symbol);
                Periodicity barPeriodicity = GetBarPeriodicity(periodicity);
                return symbolHistory.QueryBarHistoryMetaFile(barPeriodicity, quoteType);
            }
        }

        public MarketHistoryMetaFileReport QueryTickHistoryMetaFile(string symbol, bool includeLevel2)
        {
            using (new MethodLogger(logger, () => string.Format("QueryTickHistoryFile({0}, {1})", symbol, includeLevel2)))
            {
                SymbolHistory symbolHistory = GetSymbolHistory(symbol);
                return symbolHistory.QueryTickHistoryMetaFile(includeLevel2);
            }
        }

        /// <summary>
        /// Returns false, instead of throwing, when the manager is disposed or when creation fails
        /// for any reason, including a duplicate symbol. The failure is logged.
        /// </summary>
        public bool AddSymbol(string symbol)
        {
            logger.Info(() => symbol + " symbol creation...");
            try
            {
                lock (disposeLock)
                {
                    if (disposed)
                        return false;

                    // The check and the insert happen under disposeLock, so two concurrent
                    // AddSymbol calls for one symbol cannot both pass the check.
                    if (symbolToHistory.ContainsKey(symbol))
                        throw new ArgumentException("An item with the same key has already been added.");

                    // Adding through IDictionary throws on a duplicate key, unlike TryAdd. Any
                    // collision therefore reaches the catch block and yields false.
                    var symbolHistory = new SymbolHistory(symbol, periodicityToStorageInterval, historyStore.CreateSymbolHistoryStore(symbol), saveTickLevel2History, cache, cacheFiles, monitoringService);
                    ((IDictionary<string, SymbolHistory>)symbolToHistory).Add(symbol, symbolHistory);
                }
            }
            catch (Exception exception)
            {
                logger.Error(() => symbol + " symbol creation failed.", exception);
                return false;
            }

            logger.Info(() => symbol + " symbol created successfully.");
            return true;
        }

        /// <summary>
        /// Returns false, instead of throwing, when the manager is disposed or the symbol is
        /// unknown. The KeyNotFoundException is logged as the failure.
        /// </summary>
        public bool RemoveSymbol(string symbol)
        {
            logger.Info(() => symbol + " symbol deletion...");
            try
            {
                lock (disposeLock)
                {
                    if (disposed)
                        return false;

                    SymbolHistory symbolHistory;
                    // The history leaves the map before it is flushed. Queries arriving after this
                    // point get SymbolNotFoundFault rather than a history that is being disposed.
                    var removed = symbolToHistory.TryRemove(symbol, out symbolHistory);
                    if (removed)
                    {
                        // Buffered data is flushed before Dispose so it reaches the store.
                        symbolHistory.Flush();
                        symbolHistory.Dispose();
                    }
                    else
                        throw new KeyNotFoundException(symbol + " key not found.");
                }
            }
            catch (Exception exception)
            {
                logger.Error(() => symbol + " symbol deletion failed.", exception);
                return false;
            }

            logger.Info(() => symbol + " symbol deleted successfully.");
            return true;
        }

        public bool RenameSymbol(string oldSymbol, string newSymbol)
        {
            // Identical names, compared ordinally, succeed at once. This happens even if the
            // symbol does not exist and even after disposal.
            if (0 == string.CompareOrdinal(oldSymbol, newSymbol))
                return true;

            logger.Info(() => oldSymbol + "->" + newSymbol + " symbol renaming...");
            try
            {
                lock (disposeLock)
                {
                    if (disposed)
                        return false;

                    SymbolHistory oldSymbolHistory;
                    // The old history is removed and flushed before the store is renamed, so its
                    // pending data is written under the old name first.
                    if (symbolToHistory.TryRemove(oldSymbol, out oldSymbolHistory))
                    {
                        oldSymbolHistory.Flush();
                    }
                    else
                        throw new KeyNotFoundException(oldSymbol + " key not found.");

                    // If the store rename, the creation of the new history, or its insertion
                    // fails, the old history is put back under its old name. The exception is then
                    // rethrown, and the outer catch turns it into false.
                    try
                    {
                        historyStore.RenameSymbolHistoryStore(oldSymbol, newSymbol);
                        var symbolHistory = new SymbolHistory(newSymbol, periodicityToStorageInterval, historyStore.CreateSymbolHistoryStore(newSymbol), saveTickLevel2History, cache, cacheFiles, monitoringService);
                        ((IDictionary<string, SymbolHistory>)symbolToHistory).Add(newSymbol, symbolHistory);
                    }
                    catch
                    {
                        ((IDictionary<string, SymbolHistory>)symbolToHistory).Add(oldSymbol, oldSymbolHistory);
                        throw;
                    }

                    // The old history is disposed only after the new one has been registered. In
                    // the failure path it stays live in the map.
                    oldSymbolHistory.Dispose();
                }
            }
            catch (Exception exception)
            {
                logger.Error(() => oldSymbol + "->" + newSymbol + " symbol renaming failed.", exception);
                return false;
            }

            logger.Info(() => oldSymbol + "->" + newSymbol + " symbol renamed successfully.");
            return true;
        }

        public string[] GetSymbols()
        {
            // Returns a snapshot array of the current keys. Symbols added or removed later do not
            // change it.
            return symbolToHistory.Keys.ToArray();
        }

        #region IDisposable Members

        public void Dispose()
        {
            // The Deinitializing state is reported on every call, including repeated calls after
            // disposal has completed.
            state.ChangeState(StateCodes.Deinitializing, SeverityCodes.Info, "HistoryManager is disposing.");
            try
            {
                lock (disposeLock)
                {
                    if (disposed)
                        return;

                    // Disposing the timer first stops new flush callbacks from starting. A
                    // callback already running blocks on disposeLock until this block ends, and it
                    // then sees disposed set.
                    flushTimer.Dispose();

                    logger.Info(() => flushOnDispose ? "Flushing/Disposing history..." : "Disposing history...");
                    // Histories are flushed, if configured, and then disposed concurrently.
                    Parallel.ForEach(symbolToHistory.Values, history => { if (flushOnDispose) history.Flush(); history.Dispose(); });
                    logger.Info(() => (flushOnDispose ? "Flushing/Disposing history..." : "Disposing history...") + " successfully finished");

                    // The flag is set only after every history has been processed. If any history
                    // throws, disposed stays false, the state goes to DeinitializationFailed, and
                    // the exception is rethrown. A later call will try again.
                    disposed = true;
                }
            }
            catch (Exception ex)
            {
                this.state.ChangeState(StateCodes.DeinitializationFailed, SeverityCodes.Fatal, "HistoryManager is failed to dispose!");
                logger.Error(() => "Failed to dispose History Manager.", ex);
                throw;
            }
            this.state.ChangeState(StateCodes.Deinitialized, SeverityCodes.Info, flushOnDispose ? "HistoryManager is flushed/disposed." : "HistoryManager is disposed.");
        }

        #endregion

        private void OnFlushTimerElapsed(object param)
        {
            // Flush errors are caught so that the timer thread never sees an exception. The state
            // moves to Broken, but the timer is still re-armed.
            try
            {
                Flush();
            }
            catch (Exception e)
            {
                this.state.ChangeState(StateCodes.Broken, SeverityCodes.Fatal, "HistoryManager failed to flush.");
                logger.Error(() => "Failed to flush History Manager.", e, TimeSpan.FromMinutes(10));
            }

            // The re-arm check runs under disposeLock, so a timer already disposed by Dispose is
            // never armed again.
            lock (disposeLock)
            {
                if (!disposed)
                    flushTimer.Change(flushInterval, TimeSpan.Zero);
            }
        }

        /// <summary>
        /// The lock is taken once per history rather than across the loop. Add, remove, rename and
        /// Dispose can run between symbols, and the flush stops early once disposal has happened.
        /// </summary>
        private void Flush()
        {
            logger.Info(() => "Flushing history...");
            // Values returns a snapshot, so the loop is not disturbed when symbols are added or
            // removed during the flush.
            foreach (SymbolHistory history in symbolToHistory.Values)
            {
                lock (disposeLock)
                {
                    if (disposed)
                        return;

                    history.Flush();
                }
            }
            logger.Info(() => "History flush completed.");
        }

        /// <summary>
        /// Shared lookup for all per-symbol operations. An unknown symbol becomes a
        /// SymbolNotFoundFault server fault instead of a KeyNotFoundException.
        /// </summary>
        private SymbolHistory GetSymbolHistory(string symbol)
        {
            SymbolHistory history;
            if (!symbolToHistory.TryGetValue(symbol, out history))
                throw new ServerFaultException<SymbolNotFoundFault>(symbol + " symbol not found");
            return history;
        }

        /// <summary>
        /// Accepts only the exact enum names of configured periodicities. Any other string,
        /// including a different letter case, raises UnknownPeriodicityFault.
        /// </summary>
        private Periodicity GetBarPeriodicity(string periodicity)
        {
            Periodicity barPeriodicity;
            if (!acronimToPeriodicity.TryGetValue(periodicity, out barPeriodicity))
                throw new ServerFaultException<UnknownPeriodicityFault>(periodicity + " periodicity not found");
            return barPeriodicity;
        }

        /// <summary>
        /// A struct used in a using block to time a call. It records the start time when built and
        /// writes one debug line with the elapsed milliseconds when disposed.
        /// </summary>
        private struct MethodLogger : IDisposable
        {
            private readonly ILogger logger;
            private readonly Func<string> messageFunc;
            private readonly DateTime time;

            public MethodLogger(ILogger logger, Func<string> messageFunc)
            {
                this.logger = logger;
                this.messageFunc = messageFunc;
                this.time = DateTime.Now;
            }

            public void Dispose()
            {
                // The struct is copied to a local because a lambda inside a struct member cannot
                // capture this.
                MethodLogger self = this;
                logger.Debug(() => string.Format("{0} completed in {1} ms.", self.messageFunc(), (DateTime.Now - self.time).TotalMilliseconds));
            }
        }
    }
}
