/*
 * Ticks from an observable feed are filtered by the imported symbol and optionally a time range,
 * then mapped to TickValues. MergeToFiles splits them into per-day buffers, merges each buffer
 * into the plain and the Level2 day stores of the local symbol, and folds the buffers' first and
 * last times into one range. Only after that range is known do the bid and ask BarHistoryImporters
 * rebuild bars, over the requested range if one was given, else over the merged range.
 * ImportTicksInternal makes the pipeline hot and starts it at once, so the work runs even if no
 * one subscribes, and callers get a single Unit when it ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalraVo.BusinessObjects;
using ZalraVo.Common;
using ZalraVo.Common.Business;
using ZalraVo.Common.Time;
using ZalraVo.Server.Monitoring;
using ZalraVo.Server.QuoteHistory.Collections;
using ZalraVo.Server.QuoteHistory.Engine;
using ZalraVo.Server.QuoteHistory.Serialization;
using ZalraVo.Server.QuoteHistory.Store;

namespace ZalraVo.Server.QuoteHistory.Interoperability
{

    /// <summary>
    /// Imports ticks for one instrument into the local store, merging them into per-day chunks
    /// and then rebuilding bid and ask bars for the affected range.
    /// </summary>
    public class TickHistoryImporter:IDisposable
    {
        private readonly IHistoryStore localHistoryStore;
        private readonly IObservable<FeedTick> importedTicks;
        /// <summary>
        /// Stored ticks go under localSymbol; incoming ticks are kept only when their Symbol equals
        /// importedSymbol.
        /// </summary>
        private readonly string localSymbol;
        private readonly string importedSymbol;

        private readonly IMonitoringService monitoringService;
        /// <summary>
        /// One bar importer per price side, both sharing the same periodicity deduction tree.
        /// </summary>
        private readonly BarHistoryImporter bidImporter;
        private readonly BarHistoryImporter askImporter;
        private readonly ILogger logger;

        /// <summary>
        /// The keys of localPeriodicities build the deduction tree; its roots become the only
        /// periodicities the tick provider accepts and the needed set of each bar importer.
        /// </summary>
        public TickHistoryImporter(IHistoryStore localHistoryStore, IObservable<FeedTick> importedTicks, string localSymbol, string importedSymbol, IDictionary<Periodicity, TimeInterval> localPeriodicities, IMonitoringService monitoringService)
        {
            this.localHistoryStore = localHistoryStore;
            this.importedTicks = importedTicks;
            this.localSymbol = localSymbol;
            this.importedSymbol = importedSymbol;
            this.monitoringService = monitoringService;
            var deductionTree = new PeriodicityDeductionTree(localPeriodicities.Keys);
            
            bidImporter = CreateBarHistoryImporter(localSymbol, importedSymbol, localHistoryStore, localPeriodicities, deductionTree, FxPriceType.Bid, monitoringService);
            askImporter = CreateBarHistoryImporter(localSymbol, importedSymbol, localHistoryStore, localPeriodicities, deductionTree, FxPriceType.Ask, monitoringService);

            logger = monitoringService.GetLogger<TickHistoryImporter>();
        }

        /// <summary>
        /// Mutable start/end pair, used both for a caller's requested range and for merged
        /// first/last tick times.
        /// </summary>
        private class TimeLimits 
        {
            public DateTime Start;
            public DateTime End; 
        }

        /// <summary>
        /// Returns a hot observable; if no day was merged, it yields one Unit without rebuilding
        /// any bars.
        /// </summary>
        public IObservable<Unit> ImportTicks(bool overrideExisting)
        {
            // Null ticks pass the filter on purpose: they become default TickValues downstream and
            // close the current day buffer.
            IObservable<FeedTick> filteredTicks = importedTicks.Where(tick => tick == null || tick.Symbol == importedSymbol);
            return ImportTicksInternal(filteredTicks, null, overrideExisting);
        }

        /// <summary>
        /// Bars are rebuilt over the whole requested range, even when no tick falls inside it.
        /// </summary>
        public IObservable<Unit> ImportTicks(DateTime fromInclusive, DateTime toInclusive, bool overrideExisting)
        {
            var interval = new TimeLimits { Start = fromInclusive, End = toInclusive };
            // && binds tighter than ||, so null ticks pass whatever the range.
            IObservable<FeedTick> filteredTicks = importedTicks.Where(tick => tick == null || tick.Symbol == importedSymbol && fromInclusive <= tick.Time && tick.Time <= toInclusive);
            return ImportTicksInternal(filteredTicks, interval, overrideExisting);
        }

        /// <summary>
        /// The caller's Observable.Using disposes the returned chain store after the merge.
        /// </summary>
        private static IChunkStore<ChainChunk<TickValue>> CreateTickChainStore(ISymbolHistoryStore symbolHistoryStore, bool includeLevel2, IFormatter<TickValue> formatter)
        {
            var tickStore = symbolHistoryStore.CreateTickStore(includeLevel2, TimeInterval.Day);
            return new ChainStore<TickValue, TickValueList>(tickStore, formatter, tickStore.ChunkName, true);
        }

        private static BarHistoryImporter CreateBarHistoryImporter(string localSymbol, string importedSymbol, IHistoryStore localHistoryStore, IDictionary<Periodicity, TimeInterval> localPeriodicities, PeriodicityDeductionTree deductionTree, FxPriceType priceType, IMonitoringService monitoringService)
        {
            // Bars for this price side are read back from the local tick store and written through
            // BarChainStoreFactory.
            var historyProvider = new TickHistoryProvider(deductionTree.Roots, localHistoryStore, priceType);
            var destStoreFactory = new BarChainStoreFactory(localHistoryStore, priceType);
            var neededPeriodicities = new HashSet<Periodicity>(deductionTree.Roots);
            // The tick provider reads the local store, where the ticks stand under the local symbol.
            return new BarHistoryImporter(localSymbol, localSymbol, localPeriodicities, neededPeriodicities, deductionTree, historyProvider, destStoreFactory, monitoringService);
        }

                private IObservable<Unit> ImportTicksInternal(IObservable<FeedTick> ticks, TimeLimits interval, bool overrideExisting)
        {
            // Defer postpones the logging and merging until Connect below subscribes.
            var importingHistory = Observable.Defer(() =>
            {
                logger.Debug(()=> importedSymbol + "->"+ localSymbol + " import started.");

                logger.Info(()=>"Importing ticks.");

                var tickValues = ticks.Select(tick => tick == null ? default(TickValue) : new TickValue(tick.Id, tick.Level2));
                var ticksToMerge = MergeToFiles(tickValues, overrideExisting);

                return ticksToMerge;
            }).SelectMany(minMaxTime =>
            {
                // minMaxTime is null when no buffer was merged, since that is the Aggregate seed.
                if (minMaxTime == null && interval == null) //Nothing to import
                {
                    return Observable.Return(new Unit());
                }

                if (minMaxTime!=null)
                    logger.Debug(()=>"First tick time: " + minMaxTime.Start + ". Last tick time: " + minMaxTime.End);

                // A requested range wins over the merged ticks' range, e.g. a requested day is
                // rebuilt in full even if ticks covered only its morning.
                var importInterval = interval ?? minMaxTime;

                // Bars are rebuilt only after every day has been merged, because Aggregate
                // emits once at completion.
                bidImporter.ImportHistoryBars(importInterval.Start, importInterval.End, true);
                askImporter.ImportHistoryBars(importInterval.Start, importInterval.End, true);

                logger.Debug(() => importedSymbol + "->" + localSymbol + " import completed.");

                return Observable.Return(new Unit());
            });

            // PublishLast keeps only the final Unit and replays it to late subscribers; Connect
            // starts the import now, so the returned observable need not be subscribed for the
            // work to run.
            var connectableImportingHistory = importingHistory.PublishLast();
            connectableImportingHistory.Connect();
            return connectableImportingHistory;
        }

        /// <summary>
        /// Merges ticks per day into both the plain and the Level2 stores and returns the
        /// overall first/last tick time, or null if no day was merged.
        /// </summary>
        private IObservable<TimeLimits> MergeToFiles(IObservable<TickValue> ticks, bool overwriteExisting)
        {
            // Defer plus three nested Using calls open the symbol store and both chain stores once
            // per subscription and dispose them when merging completes or fails.
            var aggregateStarts = Observable.Defer(() =>
                Observable.Using(() => localHistoryStore.CreateSymbolHistoryStore(localSymbol), symbolStore =>
                    Observable.Using(() => CreateTickChainStore(symbolStore, false, FeedTickFormatter.Instance), tickStore =>
                        Observable.Using(() => CreateTickChainStore(symbolStore, true, FeedTickLevel2Formatter.Instance), tickLevel2Store =>
                            {
                                    // Consecutive ticks in the same day form one buffer. Input
                                    // out of time order can give several buffers for one day,
                                    // and each is merged separately.
                                    var groupedTicksFromFile = ticks
                                        .BufferUntilChanged(tick => tick != default(TickValue) ? ChunkPeriod.Create(tick.Time, TimeInterval.Day) : default(ChunkPeriod))
                                        .Where(buffer => buffer.Key != default(ChunkPeriod));
                                    // Each day's merge runs synchronously inside SelectMany, which
                                    // then emits that buffer's first and last tick times.
                                    return groupedTicksFromFile
                                        .SelectMany(buffer =>
                                        {
                                            var period = buffer.Key;
                                            var ticksToMerge = buffer.Value;

                                            var firstChangedTickTime = DateTime.MaxValue;
                                            var lastChangedTickTime = DateTime.MinValue;

                                            // Each store has its own comparer, GetComparer(false)
                                            // for plain and GetComparer(true) for Level2, so each
                                            // day file is judged changed by its own comparison.
                                            MergeToFile(period, ticksToMerge, tickStore, TickValue.GetComparer(false), overwriteExisting, ref firstChangedTickTime, ref lastChangedTickTime);
                                            MergeToFile(period, ticksToMerge, tickLevel2Store, TickValue.GetComparer(true), overwriteExisting, ref firstChangedTickTime, ref lastChangedTickTime);

                                            // This relies on the buffer being in time order: First
                                            // and Last are taken as the day's min and max.
                                            return Observable.Return(new TimeLimits
                                            {
                                                Start = ticksToMerge.First().Time,
                                                End = ticksToMerge.Last().Time
                                            });
                                        });
                                }
                            ))));

            // Aggregate with a null seed emits once, on completion: null if no buffer arrived,
            // else the earliest Start and latest End, e.g. (10:00, 18:00) and (09:30, 12:00) give
            // (09:30, 18:00).
            return aggregateStarts.Aggregate<TimeLimits, TimeLimits>(null, (prev, curr) =>
            {
                var comparer = Comparer<DateTime>.Default;
                if (prev == null)
                    return curr;
                    return new TimeLimits()
                        { Start = comparer.Min(prev.Start, curr.Start), End = comparer.Max(prev.End, curr.End) };
            });
        }

        /// <summary>
        /// Reads the stored ticks of one day, merges the new ones by time, renumbers the ids,
        /// and rewrites the day only if something differs under the comparer.
        /// </summary>
        private static void MergeToFile(ChunkPeriod period, IList<TickValue> ticks, IChunkStore<ChainChunk<TickValue>> ticksStore, IEqualityComparer<TickValue> comparer, bool overwriteExisting, ref DateTime firstChangedTickTime, ref DateTime lastChangedTickTime)
        {
            // Reads from the day start while tick time is before the day end, so only this day's
            // stored ticks load.
            var existingTicks = ticksStore.Enumerate(TickHistory.TickPeriodicity, true, period.StartsAt, tickTime => tickTime < period.EndsAt).ToArray();
            // Ticks are merged by time; overwriteExisting passes UseTarget, else UseSource, with
            // existingTicks as the receiver and the new ticks as the argument.
            var mergedTicks = existingTicks.MergeByKeyOrder(ticks, x => x.Time, overwriteExisting ? MergeOption.UseTarget : MergeOption.UseSource).ToArray();

            // Ids are renumbered before the diff, so ticks whose only change is their index also
            // count as changed.
            UpdateTickIds(mergedTicks);

            // An empty result means the merge changed nothing and the day is not rewritten.
            var changedTicks = mergedTicks.Except(existingTicks, comparer).ToArray();

            if (changedTicks.Length > 0)
            {
                if (firstChangedTickTime > changedTicks.First().Time)
                    firstChangedTickTime = changedTicks.First().Time;

                if (lastChangedTickTime < changedTicks.Last().Time)
                    lastChangedTickTime = changedTicks.Last().Time;

                // When anything changed, every part of the day is rewritten, numbered from 0 in
                // the ChunkId; e.g. 70,000 ticks give parts 0, 1 and 2 with 32767, 32767 and 4466
                // ticks.
                byte minute = 0;
                // The chunk index is a byte and a day's ticks are split into parts of 32767.
                // The assert expects fewer than 60 parts.
                foreach (var minuteTicks in mergedTicks.Buffer(SymbolHistory.MaxCountPerChunk))
                {
                    ticksStore.Write(new ChainChunk<TickValue>(new ChunkId(period, minute), minuteTicks), null);
                    minute++;
                    Debug.Assert(minute < 60);
                }
            }
        }

        /// <summary>
        /// Adjacent ticks with same time should have distinct and sequential indices. 
        /// </summary>
        private static void UpdateTickIds(TickValue[] ticks)
        {
            // Example: times t, t, t, u with indices 0, 0, 5, 3 become 0, 1, 2, 0.
            if (ticks.Length == 0)
                return;

            var previousTickId = ticks[0].Id;
            // The first tick always ends up with index 0, whatever it carried.
            if (previousTickId.Index != 0)
                ticks[0] = new TickValue(new FeedTickId(ticks[0].Id.Time), ticks[0].Level2);

            for (var index = 1; index < ticks.Length; index++)
            {
                var tick = ticks[index];
                if (previousTickId.Time == tick.Time)
                {
                    // Convert.ToByte throws OverflowException when more than 256 ticks share a
                    // time, as the index would pass 255.
                    byte id = Convert.ToByte(previousTickId.Index + 1);
                    if (tick.Id.Index != id)
                        ticks[index] = new TickValue(
                            new FeedTickId(tick.Time, id), tick.Level2);
                }
                else if (tick.Id.Index != 0)
                    ticks[index] = new TickValue(new FeedTickId(ticks[index].Id.Time), ticks[index].Level2);
                
                // Takes the renumbered id so the next tick continues the sequence.
                previousTickId = ticks[index].Id;
            }
        }

        /// <summary>
        /// Nothing to release here; stores are opened and disposed per merge.
        /// </summary>
        public void Dispose()
        {}
    }
}
