/*
 * Writes quote history in bulk: it imports ticks and bars into chunk periods, removes time ranges,
 * and rebuilds bar series from ticks or from smaller bars. Every store change goes through
 * ImportPeriod, RewritePeriodWithout, DeleteChunks and WriteChunks, which replace all the chunks
 * of a period at once. Rebuilds arrange the requested periodicities into a tree with CreateTree
 * and read the root series once. That series is shared through published observables: each level
 * stores its bars and feeds them to its children, and Connect is called only after all children
 * have subscribed. ImportTicksAndRebuild instead tags items with PositionKind, so that only bars
 * touching the imported span are rebuilt, and it pulls in neighbouring stored periods as context.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using ZalraVo.Common.Time;
using ZalraVo.Server.Monitoring;
using ZalraVo.Server.QuoteHistory.Collections;
using ZalraVo.Server.QuoteHistory.Engine;
using ZalraVo.Server.QuoteHistory.Serialization;
using ZalraVo.Server.QuoteHistory.Store;

#endregion

namespace ZalraVo.Server.QuoteHistory.Interoperability
{
    /// <summary>
    /// Each public call opens and disposes its own symbol and chunk stores; the instance keeps only
    /// the injected services and the periodicity settings.
    /// </summary>
    public class BulkHistoryWriter
    {
        /// <summary>
        /// Tick chunks, and the tick periods passed between the import and the rebuild in
        /// ImportTicksAndRebuild, are cut per day; bar series use the interval configured for their
        /// periodicity instead.
        /// </summary>
        private const TimeInterval StorageInterval = TimeInterval.Day;

        private readonly IHistoryStore historyStore;
        private readonly IMonitoringService monitoringService;
        /// <summary>
        /// Maps each supported periodicity to the interval its bar chunks are stored in; an indexer
        /// lookup with any other periodicity throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Periodicity, TimeInterval> periodicitySettings;

        public BulkHistoryWriter(IHistoryStore historyStore, IDictionary<Periodicity, TimeInterval> periodicitySettings, IMonitoringService monitoringService)
        {
            this.historyStore = historyStore;
            this.monitoringService = monitoringService;
            // Copied, so later changes to the caller's dictionary do not affect this writer.
            this.periodicitySettings = new Dictionary<Periodicity, TimeInterval>(periodicitySettings);
        }

        #region Import

        /// <summary>
        /// Imports ticks of any number of symbols, grouping them by symbol and by day period and
        /// merging each day with what is already stored.
        /// </summary>
        public void ImportTicks(IEnumerable<FeedTick> ticks, bool level2, bool overwriteTickChainsWithEqualTime, ITransaction transaction = null)
        {
            // The container supplies each symbol's tick chain store through GetTickChainStore and
            // is disposed once the import has run.
            using (var chainStoreContainer = new TickChainStoreDisposeContainer(historyStore, level2))
            using (ImportTicksInternal(ticks, level2, overwriteTickChainsWithEqualTime, chainStoreContainer, transaction).SelectMany(x => x).Subscribe()) { }
        }

        /// <summary>
        /// Imports ticks as ImportTicks does, then rebuilds bid and ask bars of the configured
        /// periodicities, limited to bars that contain imported ticks.
        /// </summary>
        public void ImportTicksAndRebuild(IEnumerable<FeedTick> ticks, bool level2, bool overwriteTickChainsWithEqualTime, ITransaction transaction = null)
        {
            // Periodicity.None is added to the set; the periodicities that CreateTree places under
            // it are rebuilt directly from ticks.
            var sequence = new SortedSet<Periodicity>(periodicitySettings.Keys) { Periodicity.None };
            var tree = CreateTree(sequence);
            var children = tree[Periodicity.None];
            // Observable.Using ties the chain store container's lifetime to this subscription.
            Observable.Using(
                () => new TickChainStoreDisposeContainer(historyStore, level2),
                (TickChainStoreDisposeContainer chainStoreContainer) =>
                    ImportTicksInternal(ticks, level2, overwriteTickChainsWithEqualTime, chainStoreContainer, transaction)
                        .SelectMany(symbolBuffers =>
                        {
                            var symbol = symbolBuffers.Key;
                            var tickStore = chainStoreContainer.GetTickChainStore(symbol);
                            // The imported day buffers are widened with stored neighbouring days,
                            // giving a position-tagged tick stream that covers every child bar
                            // period the import touches.
                            var preparedTickPeriods = PrepareForRebuild(symbolBuffers, StorageInterval, children, tickStore, transaction);
                            return preparedTickPeriods
                                .Publish(o =>
                                {
                                    foreach (var child in children)
                                    {
                                        var sourceBids = o.Select(x =>
                                        {
                                            var tick = x.Value;
                                            // Each tick becomes a one-price bar at its best bid
                                            // and keeps its position tag, which marks whether it
                                            // lies inside the imported span.
                                            var value = new HistoryBar(tick.Time, x.Value.BestBid.Price);
                                            return new PositionNotification<HistoryBar>(value, x.Position);
                                        });
                                        RebuildRecursive2(sourceBids, symbol, FxPriceType.Bid, child, tree, transaction);
                                        var sourceAsks = o.Select(x =>
                                        {
                                            var tick = x.Value;
                                            var value = new HistoryBar(tick.Time, x.Value.BestAsk.Price);
                                            return new PositionNotification<HistoryBar>(value, x.Position);
                                        });
                                        RebuildRecursive2(sourceAsks, symbol, FxPriceType.Ask, child, tree, transaction);
                                    }
                                    // Returning o makes the outer pipeline subscribe as well,
                                    // which starts the shared stream once all rebuild chains are
                                    // attached.
                                    return o;
                                });
                        }))
                .Subscribe();
        }

        /// <summary>
        /// Imports bars of one symbol, periodicity and price type, merging them with stored bars
        /// one storage period at a time; overwriteBarsWithEqualTime decides which of two bars with
        /// equal time is kept.
        /// </summary>
        public void ImportBars(string symbol, Periodicity periodicity, FxPriceType priceType, IEnumerable<HistoryBar> bars, bool overwriteBarsWithEqualTime, ITransaction transaction = null)
        {
            // Bars are chunked by the interval configured for their periodicity; for example, if
            // minute bars are configured with a day interval, each calendar day of bars forms one
            // chunk period.
            var storageInterval = periodicitySettings[periodicity];
            var storagePeriodicity = new Periodicity(storageInterval, 1);
            using (var symbolStore = historyStore.CreateSymbolHistoryStore(symbol))
            using (var fileStore = symbolStore.CreateBarStore(periodicity, priceType, storageInterval))
            {
                var chainStore = new ChainStore<HistoryBar, List<HistoryBar>>(fileStore, BarFormatter.Instance, fileStore.ChunkName, false);
                // Consecutive bars with the same storage period start form one buffer and one
                // ImportPeriod call.
                foreach (var bufferByPeriod in bars.BufferUntilChanged(bar => storagePeriodicity.GetPeriodStartTime(bar.Time)))
                {
                    var period = new ChunkPeriod(bufferByPeriod.Key, storageInterval);
                    var buffer = bufferByPeriod.Value;
                    ImportPeriod(period, periodicity, overwriteBarsWithEqualTime, buffer, chainStore, EqualityComparer<HistoryBar>.Default, transaction);
                }
            }
        }

        #endregion

        #region Remove

        /// <summary>
        /// Removes ticks from from to to inclusive; the bounds may be given in either order.
        /// </summary>
        public void RemoveTicks(string symbol, bool level2, DateTime from, DateTime to, ITransaction transaction = null)
        {
            using (var symbolStore = historyStore.CreateSymbolHistoryStore(symbol))
            using (var fileStore = symbolStore.CreateTickStore(level2, StorageInterval))
            {
                var formatter = GetTickFormatter(level2);
                Remove<TickValue, TickValueList>(fileStore, formatter, from, to, transaction);
            }
        }

        /// <summary>
        /// Removes bars of one periodicity and price type from from to to inclusive, using chunks
        /// of the interval configured for that periodicity.
        /// </summary>
        public void RemoveBars(string symbol, DateTime from, DateTime to, Periodicity periodicity, FxPriceType priceType, ITransaction transaction = null)
        {
            using (var symbolStore = historyStore.CreateSymbolHistoryStore(symbol))
            using (var fileStore = symbolStore.CreateBarStore(periodicity, priceType, periodicitySettings[periodicity]))
                Remove<HistoryBar, List<HistoryBar>>(fileStore, BarFormatter.Instance, from, to, transaction);
        }

        #endregion

        #region Rebuild

        /// <summary>
        /// Rebuilds every configured periodicity from ticks, for both bid and ask.
        /// </summary>
        public void RebuildBarsFromTicks(string symbol, bool level2, DateTime from, DateTime to, ITransaction transaction = null)
        {
            RebuildBarsFromTicks(symbol, level2, from, to, periodicitySettings.Keys, transaction);
        }

        public void RebuildBarsFromTicks(string symbol, bool level2, DateTime from, DateTime to, IEnumerable<Periodicity> periodicities, ITransaction transaction = null)
        {
            RebuildBars(symbol, level2, from, to, periodicities, null, transaction);
        }

        /// <summary>
        /// The other price type is passed as skipType, so only bars of priceType are rebuilt.
        /// </summary>
        public void RebuildBarsFromTicks(string symbol, bool level2, DateTime from, DateTime to, IEnumerable<Periodicity> periodicities, FxPriceType priceType, ITransaction transaction = null)
        {
            RebuildBars(symbol, level2, from, to, periodicities, priceType == FxPriceType.Bid ? FxPriceType.Ask : FxPriceType.Bid, transaction);
        }

        /// <summary>
        /// Rebuilds the configured periodicities that CanBeDerivedFrom accepts for rootPeriodicity,
        /// using the stored bars of the smallest periodicity in the resulting tree as the source.
        /// </summary>
        public void RebuildBarsFromBars(string symbol, FxPriceType priceType, DateTime from, DateTime to, Periodicity rootPeriodicity, ITransaction transaction = null)
        {
            RebuildBarsFromBars(symbol, priceType, from, to, periodicitySettings.Keys.Where(x => x.CanBeDerivedFrom(rootPeriodicity)), transaction);
        }

        public void RebuildBarsFromBars(string symbol, FxPriceType priceType, DateTime from, DateTime to, IEnumerable<Periodicity> periodicities, ITransaction transaction = null)
        {
            // Throws ArgumentException when a requested periodicity has no storage setting.
            var sequence = CreatePeriodicitiesSubset(periodicities);
            var tree = CreateTree(sequence);
            // With two or more periodicities, the second smallest can only hang under the
            // smallest, so the first tree entry is the smallest periodicity; with a single
            // periodicity the tree is empty and First throws.
            var root = tree.First();
            var rootPeriodicity = root.Key;
            using (var symbolStore = historyStore.CreateSymbolHistoryStore(symbol))
            using (var fileStore = symbolStore.CreateBarStore(rootPeriodicity, priceType, periodicitySettings[rootPeriodicity]))
            {
                var chainStore = new ChainStore<HistoryBar, List<HistoryBar>>(fileStore, BarFormatter.Instance, fileStore.ChunkName, false);
                var children = root.Value;

                // Reading spans whole child periods around the range: with children H1 and D1 and
                // from at 10:30, readStart is that day's midnight, the start of the D1 bar holding
                // from.
                var readStart = children.Min(x => x.GetPeriodStartTime(from));
                // With the same children and to at 15:20, readEnd is the next midnight, the end of
                // the D1 bar holding to.
                var readEnd = children.Max(x => x.GetPeriodStartTime(to) + x);
                // Enumerate yields stored root bars from readStart while their time stays before
                // readEnd.
                var source = chainStore.Enumerate(TickHistory.TickPeriodicity, true, readStart, time => time < readEnd, transaction).ToObservable();

                // Publish lets every child subscribe before reading starts; Connect below then
                // pushes the bars once to all of them.
                var publishedSource = source.Publish();

                var subscriptions = new CompositeDisposable(children.Count + 1);
                try
                {
                    foreach (var child in children)
                        subscriptions.Add(RebuildRecursive(publishedSource, symbol, priceType, child, from, to, tree, transaction));

                    // Connected last, so that no child misses the first bars.
                    subscriptions.Add(publishedSource.Connect());
                }
                catch
                {
                    // If wiring fails, the child subscriptions already created are disposed before
                    // the exception is rethrown.
                    subscriptions.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Rebuilds the given periodicities from one symbol's stored ticks; when skipType is set,
        /// bars of that price type are not touched.
        /// </summary>
        public void RebuildBars(string symbol, bool level2, DateTime from, DateTime to, IEnumerable<Periodicity> periodicities, FxPriceType? skipType, ITransaction transaction = null)
        {
            var sequence = CreatePeriodicitiesSubset(periodicities);
            // Ticks join the set as the root, and the periodicities placed under them are built
            // directly from tick prices.
            sequence.Add(TickHistory.TickPeriodicity);
            var tree = CreateTree(sequence);
            using (var symbolStore = historyStore.CreateSymbolHistoryStore(symbol))
            using (var fileStore = symbolStore.CreateTickStore(level2, StorageInterval))
            {
                var formatter = GetTickFormatter(level2);
                var chainStore = new ChainStore<TickValue, TickValueList>(fileStore, formatter, fileStore.ChunkName, false);

                var root = tree.First();
                var rootPeriodicity = root.Key;
                var children = root.Value;

                var readStart = children.Min(x => x.GetPeriodStartTime(from));
                var readEnd = children.Max(x => x.GetPeriodStartTime(to) + x);
                var source = chainStore.Enumerate(TickHistory.TickPeriodicity, true, readStart, time => time < readEnd, transaction).ToObservable();

                var publishedSource = source.Publish();

                // The count only sizes the container: two chains per child, or one per child when
                // a price type is skipped, plus one.
                int subscriptionsCount = skipType == null ? children.Count*2 : children.Count + 1;
                var subscriptions = new CompositeDisposable(subscriptionsCount);
                try
                {
                    foreach (var child in children)
                    {
                        var skipTypeValue = skipType;
                        // Bid bars are built unless skipType is Bid.
                        if (skipTypeValue == null || skipTypeValue != FxPriceType.Bid)
                        {
                            // Each tick is mapped to a one-price bar at its best bid, which the
                            // child then deduces into its own bars.
                            var sourceBids = publishedSource.Select(tick => new HistoryBar(tick.Time, tick.BestBid.Price));
                            subscriptions.Add(RebuildRecursive(sourceBids, symbol, FxPriceType.Bid, child, from, to, tree, transaction));
                        }
                        skipTypeValue = skipType;
                        if (skipTypeValue == null || skipTypeValue != FxPriceType.Ask)
                        {
                            var sourceAsks = publishedSource.Select(tick => new HistoryBar(tick.Time, tick.BestAsk.Price));
                            subscriptions.Add(RebuildRecursive(sourceAsks, symbol, FxPriceType.Ask, child, from, to, tree, transaction));
                        }
                    }
                    subscriptions.Add(publishedSource.Connect());
                }
                catch (ArgumentOutOfRangeException)
                {
                    subscriptions.Dispose();
                    throw;
                }  
            }
        }

        #endregion

        #region Import ticks and rebuild bars

        /// <summary>
        /// Builds one stream per symbol of imported day periods. Ticks get position tags, are split
        /// by day, converted to TickValue and merged into storage, and each day's committed ticks
        /// come back tagged.
        /// </summary>
        private IObservable<IGroupedObservable<string, KeyValuePair<ChunkPeriod, PositionNotification<TickValue>[]>>> ImportTicksInternal(IEnumerable<FeedTick> ticks, bool level2, bool overwriteTickChainsWithEqualTime, TickChainStoreDisposeContainer chainStoreContainer, ITransaction transaction)
        {
            var storagePeriodicity = new Periodicity(StorageInterval, 1);
            // The comparer decides whether a merged day differs from what is stored, and only a
            // difference triggers a rewrite.
            var comparer = TickValue.GetComparer(level2);
            return ticks
                .ToObservable()
                .GroupBy(tick => tick.Symbol)
                .Select(symbolTicks =>
                {
                    var symbol = symbolTicks.Key;
                    var chainStore = chainStoreContainer.GetTickChainStore(symbol);
                    var importedTicks = symbolTicks
                        .WithPosition()
                        .BufferUntilChanged(tickPos => storagePeriodicity.GetPeriodStartTime(tickPos.Value.Time))
                        .Select(periodBuffer =>
                        {
                            var period = new ChunkPeriod(periodBuffer.Key, StorageInterval);

                            var ticksPos = periodBuffer.Value;
                                var tickValuesPos = new PositionNotification<TickValue>[ticksPos.Count];
                            for (int i = 0; i < tickValuesPos.Length; i++)
                                tickValuesPos[i] = new PositionNotification<TickValue>(ticksPos[i].Value.GetValue(true), ticksPos[i].Position);

                            // The committed ticks include the day's stored ticks too; their
                            // positions show which of them lie inside the imported span.
                            var comitted = ImportPeriod(period, TickHistory.TickPeriodicity, overwriteTickChainsWithEqualTime, tickValuesPos, chainStore, comparer, transaction);

                            return new KeyValuePair<ChunkPeriod, PositionNotification<TickValue>[]>(period, comitted);
                        });

                        // Wrapped in a grouped observable so that callers can read the symbol from
                        // Key.
                        var symbolTicksCommit = new GroupedObservable<string, KeyValuePair<ChunkPeriod, PositionNotification<TickValue>[]>>(symbol, importedTicks);
                        return symbolTicksCommit;
                });
        }

        /// <summary>
        /// Widens a stream of imported periods with stored periods so that child bars can be
        /// computed whole, then flattens the result to single positioned items. Before the first
        /// buffer it reads back to the start of the earliest child period holding the first item,
        /// between buffers it fills the skipped periods, and after the last buffer it reads to the
        /// end of the latest child period holding the last item.
        /// </summary>
        private IObservable<PositionNotification<T>> PrepareForRebuild<T>(IObservable<KeyValuePair<ChunkPeriod, PositionNotification<T>[]>> importedTickPeriods,
            TimeInterval storageInterval, List<Periodicity> children, IChunkSource<ChainChunk<T>> store, ITransaction transaction)
            where T : ITimeStamped
        {
            // A leaf has no child bars to complete, so only the gaps between buffers are filled.
            bool isLeaf = !children.Any();

            // Holds the last buffer seen, and the default value means none has arrived yet; it is
            // captured once per PrepareForRebuild call, not once per subscription.
            var prevBuffer = default(KeyValuePair<ChunkPeriod, PositionNotification<T>[]>);

            var merged = importedTickPeriods
                .SelectMany(buffer =>
                {
                    var prevPeriod = prevBuffer.Key;

                    IObservable<KeyValuePair<ChunkPeriod, PositionNotification<T>[]>> concat;
                    if (prevPeriod == default(ChunkPeriod))
                    {
                        // Example: with the first item on Wednesday at 09:00 and children H1 and
                        // W1, the earliest child start is the start of that W1 bar, so the stored
                        // days from there up to Wednesday are read first.
                        var firstItemTime = buffer.Value[0].Value.Time;
                        var startTime = isLeaf
                                            ? firstItemTime
                                            : children.Min(x => x.GetPeriodStartTime(firstItemTime));

                        var startPeriod = ChunkPeriod.Create(startTime, storageInterval);

                        // Concat tags the filled periods from the buffer's first item; in the
                        // first buffer that item is First or None, so the earlier stored days get
                        // None.
                        concat = Concat(startPeriod, buffer, store, PositionKind.None, transaction);
                    }
                    else
                    {
                        var nextPeriod = prevPeriod.NextPeriod;
                        // Days skipped between two imported days are read back; they get Middle
                        // when the next buffer starts inside the imported span, so they count
                        // toward the touched bars.
                        concat = Concat(nextPeriod, buffer, store, PositionKind.Middle, transaction);
                    }

                    prevBuffer = buffer;
                    return concat;
                }, Observable.Throw<KeyValuePair<ChunkPeriod, PositionNotification<T>[]>>, () =>
                {
                    var prevPeriod = prevBuffer.Key;
                    var prevItems = prevBuffer.Value;

                    // No buffer arrived, so nothing is appended.
                    if (prevPeriod == default(ChunkPeriod))
                        return Observable.Empty<KeyValuePair<ChunkPeriod, PositionNotification<T>[]>>();

                    // Example: with the last item on Friday at 14:00 and children H1 and W1,
                    // endTime is one tick before the end of that W1 bar, and the stored days after
                    // Friday up to it are read with None.
                    var lastItemTime = prevItems.Last().Value.Time;
                    var endTime = isLeaf
                                        ? lastItemTime
                                        : children
                                                .Max(x => x.GetPeriodStartTime(lastItemTime) + x)
                                                .AddTicks(-1);

                    var endPeriod = ChunkPeriod.Create(endTime, storageInterval);
                    var nextEndPeriod = endPeriod.NextPeriod;
                    // SafeEnumeratePeriods excludes its end, so passing nextEndPeriod includes
                    // endPeriod itself.
                    return SafeEnumeratePeriods(prevPeriod.NextPeriod, nextEndPeriod, store, PositionKind.None, transaction)
                        .ToObservable();
                })
                .SelectMany(x => x.Value);
            return merged;
        }

        /// <summary>
        /// Returns the stored periods from startPeriod up to, but excluding, endBuffer's period,
        /// followed by endBuffer itself; if startPeriod is not earlier, it returns endBuffer alone.
        /// </summary>
        private IObservable<KeyValuePair<ChunkPeriod, PositionNotification<T>[]>> Concat<T>(
            ChunkPeriod startPeriod,
            KeyValuePair<ChunkPeriod, PositionNotification<T>[]> endBuffer,
            IChunkSource<ChainChunk<T>> store,
            PositionKind position,
            ITransaction transaction)
        {
            var endPeriod = endBuffer.Key;

            var endBufferPositionKind = endBuffer.Value.First().Position;
            // The stored items in the gap belong inside the imported span only if the buffer after
            // the gap starts inside it, that is with Middle or Last.
            var lastOrMiddle = endBufferPositionKind == PositionKind.Last || endBufferPositionKind == PositionKind.Middle
                ? PositionKind.Middle
                : PositionKind.None;

            if (startPeriod < endPeriod)
            {
                var enumerable = SafeEnumeratePeriods(startPeriod, endPeriod, store, lastOrMiddle, transaction).Concat(EnumerableEx.Return(endBuffer));
                return enumerable.ToObservable();
            }
            return Observable.Return(endBuffer);
        }

        /// <summary>
        /// Reads every stored period from startPeriod up to, but excluding, endPeriod and tags all
        /// items with position; periods without chunks are simply absent.
        /// </summary>
        private IEnumerable<KeyValuePair<ChunkPeriod, PositionNotification<T>[]>> SafeEnumeratePeriods<T>(ChunkPeriod startPeriod, ChunkPeriod endPeriod, IChunkSource<ChainChunk<T>> store, PositionKind position, ITransaction transaction)
        {
            // BinaryTake starts at the first id whose period is startPeriod and takes ids while
            // their period is before endPeriod.
            var withinPeriod = store.Ids.BinaryTake(true, chunkId => chunkId.Period, startPeriod, period => period < endPeriod).ToArray();
            if (withinPeriod.Length > 0)
            {
                return withinPeriod
                    .BufferUntilChanged(chunkId => chunkId.Period)
                    .Select(chunkIdsBuffer =>
                        new KeyValuePair<ChunkPeriod, PositionNotification<T>[]>(
                            chunkIdsBuffer.Key,
                            ReadPeriod(chunkIdsBuffer, store, transaction)
                                .Select(x => new PositionNotification<T>(x, position))
                                .ToArray()));
            }
            return Enumerable.Empty<KeyValuePair<ChunkPeriod, PositionNotification<T>[]>>();
        }

        #endregion

        #region Rebuild bars from bars

        /// <summary>
        /// Concatenates the items of all chunks of one period, in the order of their ids.
        /// </summary>
        private static T[] ReadPeriod<T>(KeyValuePair<ChunkPeriod, IList<ChunkId>> chunkIdsBuffer, IChunkSource<ChainChunk<T>> chunkSource, ITransaction transaction)
        {
            return
                chunkIdsBuffer.Value
                    .SelectMany(chunkId => chunkSource.Read(chunkId, transaction).Items)
                    .ToArray();
        }

        /// <summary>
        /// Rebuilds one periodicity from its parent's bars between from and to, stores the result,
        /// and recursively feeds the stored bars to its children; the range read back is widened to
        /// whole child periods.
        /// </summary>
        private IDisposable RebuildRecursive(IObservable<HistoryBar> parentSource, string symbol, FxPriceType priceType, Periodicity periodicity, DateTime from, DateTime to, SortedDictionary<Periodicity, List<Periodicity>> tree, ITransaction transaction = null)
        {
            var storageInterval = periodicitySettings[periodicity];
            List<Periodicity> children;
            if (!tree.TryGetValue(periodicity, out children))
                children = new List<Periodicity>(0);

            var isLeaf = children.IsEmpty();

            var minimalLevel = isLeaf ? from : children.Min(x => x.GetPeriodStartTime(from));
            // maximalLevel is the start of the last bar of this periodicity inside the widened
            // range; for example, for M1 with child H1 and to at 15:20, the H1 bar ends at 16:00
            // and maximalLevel is 15:59.
            var maximalLevel = (isLeaf ? to : children.Max(x => x.GetPeriodStartTime(to) + x)) - periodicity;

            var readFromPeriod = ChunkPeriod.Create(minimalLevel, storageInterval);
            var readToPeriod = ChunkPeriod.Create(maximalLevel, storageInterval);

            // The stores are opened when the stream is subscribed and disposed when it ends.
            var source = Observable.Using(
                () => historyStore.CreateSymbolHistoryStore(symbol),
                symbolStore => Observable.Using(
                    () => symbolStore.CreateBarStore(periodicity, priceType, storageInterval),
                    fileStore =>
                    {
                        var chainStore = new ChainStore<HistoryBar, List<HistoryBar>>(fileStore, BarFormatter.Instance, fileStore.ChunkName, false);
                        // Stored chunks from readFromPeriod through readToPeriod, with part
                        // indexes 0 to 255, are the candidates for rewriting.
                        var startReadChunkId = new ChunkId(readFromPeriod, Byte.MinValue);
                        var endReadChunkId = new ChunkId(readToPeriod, Byte.MaxValue);
                        var idsToRead = fileStore.Ids.BinaryTake(true,
                            chunkId => chunkId,
                            startReadChunkId,
                            chunkId => chunkId <= endReadChunkId
                        ).ToArray();

                        //source undeduced bars and than merged with imported bars. Deduce again
                        var barsBase = parentSource
                            .SkipWhile(bar => bar.Time < periodicity.GetPeriodStartTime(from))
                            .TakeWhile(bar => bar.Time <= to)
                            .Deduce(periodicity);
                        // The rebuilt bars are split by storage period, giving one buffer per
                        // chunk period.
                        var barsToBeStored = barsBase
                            .BufferUntilChanged(bar => ChunkPeriod.Create(bar.Time, storageInterval));

                        // Each stored period in the read range is listed with a null buffer, so
                        // that a period which gets no rebuilt bars still has its old bars in the
                        // range removed.
                        var barsToBeRemoved = idsToRead
                            .BufferUntilChanged(chunkId => chunkId.Period)
                            .Select(buffer => new KeyValuePair<ChunkPeriod, IList<HistoryBar>>(buffer.Key, null));
                        return barsToBeStored
                            .MergeByKeyOrder(barsToBeRemoved, buffer => buffer.Key, MergeOption.UseSource)
                            .SelectMany(buffer =>
                            {
                                var period = buffer.Key;
                                // Null marks a period to empty; its stored bars inside the rebuilt
                                // range are dropped and the rest are written back.
                                if (buffer.Value == null)
                                    return RewritePeriodWithout(chainStore, periodicity, period, idsToRead.Where(chunkId => chunkId.Period == period).ToArray(), periodicity.GetPeriodStartTime(from), to, transaction);
                                var bars = buffer.Value ?? Enumerable.Empty<HistoryBar>();
                                // Overwrite is on, so rebuilt bars replace stored bars with an
                                // equal time, while the period's stored bars at other times are
                                // kept.
                                return ImportPeriod(period, periodicity, true, bars, chainStore, EqualityComparer<HistoryBar>.Default, transaction);
                            });
                    }
                )
            );
            // Each child subscribes to this level's stored bars and keeps only those from its own
            // period start of from through to.
            var publishedSource = source.Publish();

            var subscriptions = new CompositeDisposable(children.Count + 1);
            try
            {
                foreach (var child in children)
                    subscriptions.Add(RebuildRecursive(publishedSource, symbol, priceType, child, from, to, tree, transaction));

                // Errors of this level are rethrown to the caller.
                subscriptions.Add(publishedSource.Subscribe(_ => { }));

                // Connect comes after every subscription so that none misses early bars; the
                // returned composite disposes all of them, the children's included.
                subscriptions.Add(publishedSource.Connect());
            }
            catch (ArgumentOutOfRangeException)
            {
                subscriptions.Dispose();
                throw;
            }
            return subscriptions;
        }

        /// <summary>
        /// Rebuild step used by ImportTicksAndRebuild: it aggregates the parent's positioned items
        /// into bars of this periodicity, keeps only the bars touching the imported span, stores
        /// them per storage period, and widens the result with stored periods for the children.
        /// </summary>
        private IDisposable RebuildRecursive2(IObservable<PositionNotification<HistoryBar>> parentSource,
            string symbol, FxPriceType priceType, Periodicity periodicity, SortedDictionary<Periodicity, List<Periodicity>> tree, ITransaction transaction)
        {
            var storageInterval = periodicitySettings[periodicity];
            List<Periodicity> children;
            if (!tree.TryGetValue(periodicity, out children))
                children = new List<Periodicity>(0);

            var source = Observable.Using(
                () => historyStore.CreateSymbolHistoryStore(symbol),
                symbolStore => Observable.Using(
                    () => symbolStore.CreateBarStore(periodicity, priceType, storageInterval),
                    fileStore =>
                    {
                        var chainStore = new ChainStore<HistoryBar, List<HistoryBar>>(fileStore, BarFormatter.Instance, fileStore.ChunkName, false);

                        var barsBase = parentSource
                            .Window(x => periodicity.GetPeriodStartTime(x.Value.Time))
                            .SelectMany(x =>
                            {
                                // The fold builds on the first item: low becomes the minimum, hi
                                // the maximum, close the last close and volume the sum; positions
                                // None, First and Middle fold to First, while Middle and Last fold
                                // to Last.
                                return x.Aggregate((result, next) =>
                                {
                                    var prevBar = result.Value;
                                    var nextBar = next.Value;
                                    if (nextBar.Low < prevBar.Low)
                                        prevBar.Low = nextBar.Low;
                                    if (nextBar.Hi > prevBar.Hi)
                                        prevBar.Hi = nextBar.Hi;
                                    prevBar.Close = nextBar.Close;
                                    prevBar.Volume += nextBar.Volume;
                                    var aggregatePosition = AggregatePosition(result.Position, next.Position);
                                    return new PositionNotification<HistoryBar>(prevBar, aggregatePosition);
                                })
                                    .Select(y =>
                                    {
                                        var bar = y.Value;
                                        // The bar takes the period start as its time, not the time
                                        // of its first item.
                                        bar.Time = x.Key;
                                        return new PositionNotification<HistoryBar>(bar, y.Position);
                                    });
                            })
                            .SkipWhile(x => x.Position == PositionKind.None)
                            .TakeWhile(x => x.Position != PositionKind.None);

                        // Each chunk period is merged into storage with overwrite on, and the
                        // result comes back with positions for PrepareForRebuild.
                        var barsToBeStorage = barsBase
                            .BufferUntilChanged(bar => ChunkPeriod.Create(bar.Value.Time, storageInterval))
                            .Select(buffer => new KeyValuePair<ChunkPeriod, PositionNotification<HistoryBar>[]>(
                                buffer.Key,
                                ImportPeriod(buffer.Key, periodicity, true, buffer.Value, chainStore, EqualityComparer<HistoryBar>.Default, transaction)));

                        // Children receive stored context periods around the rebuilt ones, just as
                        // the tick root does in ImportTicksAndRebuild.
                        return PrepareForRebuild(barsToBeStorage, storageInterval, children, chainStore, transaction);
                    }
                )
            );

            var publishedSource = source.Publish();

            var subscriptions = new CompositeDisposable(children.Count + 1);
            try
            {
                foreach (var child in children)
                    subscriptions.Add(RebuildRecursive2(publishedSource, symbol, priceType, child, tree, transaction));

                // Connected only after all children have subscribed, so none of them misses bars.
                subscriptions.Add(publishedSource.Connect());
            }
            catch (ArgumentOutOfRangeException)
            {
                subscriptions.Dispose();
                throw;
            }
            return subscriptions;
        }
        #endregion

        #region Util

        /// <summary>
        /// Folds the positions of one bar's items: First starts the imported span and Last ends it,
        /// so a bar holding both becomes First|Last, while None and Middle keep what has been
        /// gathered so far. Any value other than the four named throws ArgumentOutOfRangeException.
        /// </summary>
        private static PositionKind AggregatePosition(PositionKind aggregate, PositionKind value)
        {
            switch (value)
            {
                case PositionKind.None: return aggregate;
                case PositionKind.First: return value;
                case PositionKind.Middle: return aggregate;
                case PositionKind.Last:
                    if (aggregate == PositionKind.First)
                        return PositionKind.First | PositionKind.Last;
                    return value;
                default: throw new ArgumentOutOfRangeException("value");
            }
        }

        /// <summary>
        /// Copies the requested periodicities into a sorted set, which drops duplicates, and
        /// rejects any periodicity that has no storage setting.
        /// </summary>
        private SortedSet<Periodicity> CreatePeriodicitiesSubset(IEnumerable<Periodicity> periodicities)
        {
            var sequence = new SortedSet<Periodicity>(periodicities);
            if (!sequence.IsSubsetOf(periodicitySettings.Keys))
                throw new ArgumentException("Unsupported periodicity provided.", "periodicities");
            return sequence;
        }

        /// <summary>
        /// Hangs each periodicity under the closest smaller one it can be derived from, and the
        /// smallest needs no parent. Example: with M1, M5 and H1, where H1 derives from both, H1
        /// goes under M5. Only periodicities that have children get an entry.
        /// </summary>
        private SortedDictionary<Periodicity, List<Periodicity>> CreateTree(ISet<Periodicity> periodicities)
        {
            var tree = new SortedDictionary<Periodicity, List<Periodicity>>();
            var keys = new Periodicity[periodicities.Count];
            periodicities.CopyTo(keys, 0);
            Array.Sort(keys);
            // Walks from the largest key down; index 0 is never checked for a parent.
            for (int i = keys.Length - 1; i > 0; i--)
            {
                var key = keys[i];
                var parentFound = false;
                for (int j = i - 1; j >= 0; j--)
                {
                    var possibleParent = keys[j];
                    if (key.CanBeDerivedFrom(possibleParent))
                    {
                        List<Periodicity> children;
                        if (!tree.TryGetValue(possibleParent, out children))
                        {
                            children = new List<Periodicity>();
                            tree.Add(possibleParent, children);
                        }
                        children.Add(key);
                        parentFound = true;
                        break;
                    }
                }
                if (!parentFound)
                    throw new KeyNotFoundException(key + " parent is not found.");
            }

            // Children were appended from the largest key down, so reversing puts each list in
            // ascending order.
            tree.Values
                .ForEach(children =>
                {
                    children.Reverse(); // Сортировка по убыванию
                });

            return tree;
        }

        /// <summary>
        /// Picks the formatter that matches the level 2 flag of the tick store.
        /// </summary>
        private IFormatter<TickValue> GetTickFormatter(bool level2)
        {
            if (!level2)
                return FeedTickFormatter.Instance;

            return FeedTickLevel2Formatter.Instance;
        }

        /// <summary>
        /// Removes items from from to to inclusive: the first and last chunk periods are rewritten
        /// without them, and periods lying fully between are deleted whole.
        /// </summary>
        private void Remove<T, TList>(IFileChunkStore fileStore, IFormatter<T> formatter, DateTime from, DateTime to, ITransaction transaction = null)
            where T : ITimeStamped
            where TList : IList<T>, new()
        {
            // The bounds are swapped when given backwards, and isForward remembers the order in
            // which they came.
            bool isForward = from <= to;
            if (!isForward)
            {
                var tmp = from;
                from = to;
                to = tmp;
            }
            // Periods use the store's own storage level, so the same code serves both tick and bar
            // stores.
            var startPeriod = ChunkPeriod.Create(from, fileStore.StorageLevel);
            var endPeriod = ChunkPeriod.Create(to, fileStore.StorageLevel);
            using (var chainStore = new ChainStore<T, TList>(fileStore, formatter, fileStore.ChunkName, false))
            {
                var ids = chainStore.Ids;
                // The ids run from part 0 of the start period through part 255 of the end period.
                var affectedIds = ids.BinaryTake(true, x => x, new ChunkId(startPeriod, 0), chunkId => chunkId <= new ChunkId(endPeriod, Byte.MaxValue)).ToArray();
                if (!isForward)
                    affectedIds.Reverse();
                var chunkPeriods = affectedIds.BufferUntilChanged(x => x.Period);
                foreach (var chunkPeriodIds in chunkPeriods)
                {
                    var chunkPeriod = chunkPeriodIds.Key;
                    var chunkIds = isForward ? chunkPeriodIds.Value : chunkPeriodIds.Value.Reverse();
                    // Only the boundary periods can hold items outside the range; when from and to
                    // fall in one period, that single period is rewritten.
                    if (chunkPeriod == startPeriod || chunkPeriod == endPeriod)
                    {
                        RewritePeriodWithout(chainStore, TickHistory.TickPeriodicity, chunkPeriod, chunkIds, from, to, transaction);
                    }
                    else
                    {
                        DeleteChunks(fileStore, chunkIds, transaction);
                    }
                }
            }
        }

        /// <summary>
        /// Merges imported items into one stored period and rewrites the period only if the merged
        /// sequence differs under itemComparer, then returns the merged items. Example: stored
        /// 10:00 and 11:00 with imported 11:00' and 12:00 give 10:00, 11:00', 12:00 with overwrite
        /// on, or 10:00, 11:00, 12:00 with it off.
        /// </summary>
        private T[] ImportPeriod<T, TList>(ChunkPeriod period, Periodicity itemPeriodicity, bool overwriteItemsWithEqualTime, IEnumerable<T> importItems, ChainStore<T, TList> chainStore, IEqualityComparer<T> itemComparer, ITransaction transaction)
            where T : ITimeStamped
            where TList : IList<T>, new()
        {
            // The period's items are read from its start while they stay before its end.
            var affectedTicks = chainStore.Enumerate(itemPeriodicity, true, period.StartsAt, tickTime => tickTime < period.EndsAt, transaction).ToArray();
            // Existing and imported items are merged by time; on equal times UseTarget keeps the
            // imported item and UseSource keeps the stored one.
            var committedTicks = affectedTicks.MergeByKeyOrder(importItems, tick => tick.Time, overwriteItemsWithEqualTime ? MergeOption.UseTarget : MergeOption.UseSource).ToArray();

            if (!affectedTicks.SequenceEqual(committedTicks, itemComparer))
            {
                var ids = chainStore.Ids;
                // All parts of this period are deleted before the merged items are written as
                // fresh parts, so a shorter result leaves no old part behind.
                var idsToDelete = ids.BinaryTake(true, chunkId => chunkId.Period, period, p => p <= period).ToArray();
                DeleteChunks(chainStore.ChunkStore, idsToDelete, transaction);
                WriteChunks(chainStore, period, committedTicks, transaction);
            }
            return committedTicks;
        }

        /// <summary>
        /// Imports positioned items into one period and tags the committed result: items from the
        /// first imported time through the last get First, Middle and Last, and the other stored
        /// items get None. A bound stays open when the first item is not First or the last item is
        /// not Last.
        /// </summary>
        private PositionNotification<T>[] ImportPeriod<T, TList>(ChunkPeriod period,
            Periodicity itemPeriodicity, bool overwriteItemsWithEqualTime, IList<PositionNotification<T>> importItems,
            ChainStore<T, TList> chainStore, IEqualityComparer<T> itemComparer, ITransaction transaction)
            where T : ITimeStamped
            where TList : IList<T>, new()
        {
            var first = importItems.First();
            var last = importItems.Last();

            // MinValue leaves the lower bound open when this buffer does not hold the start of the
            // whole import.
            var readFrom = first.Position == PositionKind.First
                ? first.Value.Time
                : DateTime.MinValue;
            var readTo = last.Position == PositionKind.Last
                ? last.Value.Time
                : DateTime.MaxValue;
            var imported = ImportPeriod(period, itemPeriodicity, overwriteItemsWithEqualTime,
                importItems.Select(x => x.Value), chainStore, itemComparer, transaction);
            // Every committed item starts as None, and the code below raises those inside the
            // imported span.
            var positionedItems = new PositionNotification<T>[imported.Length];
            imported.ForEach((item, index) =>
            {
                positionedItems[index] = new PositionNotification<T>(item, PositionKind.None);
            });

            int importedStartIdx, importedEndIdx;
            // Finds the index range of items with readFrom <= time <= readTo; the end index is one
            // past the last match.
            if (positionedItems.BinaryGetIndexRange(x => x.Value.Time, readFrom, time => time <= readTo,
                out importedStartIdx, out importedEndIdx))
            {
                var pn = positionedItems[importedStartIdx].Value;
                // Example: imports at 10:00 (First) and 12:00 (Middle), stored items at 09:00,
                // 11:00 and 13:00, and readTo open: 09:00 stays None, 10:00 becomes First, and
                // 11:00, 12:00 and 13:00 become Middle.
                if (pn.Time == readFrom)
                {
                    positionedItems[importedStartIdx] = new PositionNotification<T>(positionedItems[importedStartIdx].Value, PositionKind.First);
                    ++importedStartIdx;
                }
                var lastIdx = importedEndIdx - 1;
                if (positionedItems[lastIdx].Value.Time == readTo)
                {
                    // OR-ing in Last keeps First when a single item both starts and ends the span.
                    positionedItems[lastIdx] = new PositionNotification<T>(positionedItems[lastIdx].Value, positionedItems[lastIdx].Position | PositionKind.Last);
                    --lastIdx;
                }
                for (int i = importedStartIdx; i <= lastIdx; i++)
                    positionedItems[i] = new PositionNotification<T>(positionedItems[i].Value, PositionKind.Middle);
            }
            return positionedItems;
        }

        /// <summary>
        /// Rewrites one period without its items from 'from' to 'to', both inclusive, and returns
        /// the items kept. Old chunk parts are deleted before rewriting, so a period shrinking to
        /// fewer parts leaves no stale part behind.
        /// </summary>
        private T[] RewritePeriodWithout<T, TList>(ChainStore<T, TList> chainStore, Periodicity periodicity, ChunkPeriod period, IList<ChunkId> chunkIds, DateTime from, DateTime to, ITransaction transaction)
            where T : ITimeStamped
            where TList : IList<T>, new()
        {
            // Enumerates the period with the given periodicity and keeps only items strictly
            // before from or strictly after to.
            var kept = chainStore.Enumerate(periodicity, true, period.StartsAt, time => time < period.EndsAt, transaction)
                .Where(item => item.Time < from || item.Time > to)
                .ToArray();
            DeleteChunks(chainStore.ChunkStore, chunkIds, transaction);
            WriteChunks(chainStore, period, kept, transaction);
            return kept;
        }

        /// <summary>
        /// Deletes the given ids from the last to the first.
        /// </summary>
        private void DeleteChunks(IChunkStore<FileChunk> chunkStore, IList<ChunkId> chunkIds, ITransaction transaction = null)
        {
            for (int i = chunkIds.Count - 1; i >= 0; i--)
            {
                var chunkId = chunkIds[i];
                chunkStore.Delete(chunkId, transaction);
            }
        }

        /// <summary>
        /// Writes items as consecutive parts of the period, each holding up to
        /// SymbolHistory.MaxCountPerChunk items, with part indexes counting up from 0; an empty
        /// sequence writes no part.
        /// </summary>
        private void WriteChunks<T>(IChunkStore<ChainChunk<T>> fileStore, ChunkPeriod period, IEnumerable<T> items, ITransaction transaction = null)
        {
            byte chunkIdx = 0;
            foreach (var buffer in items.Buffer(SymbolHistory.MaxCountPerChunk))
            {
                var id = new ChunkId(period, chunkIdx);
                var chunk = new ChainChunk<T>(id, buffer);
                fileStore.Write(chunk, transaction);
                chunkIdx++;
            }
        }

        #endregion
    }
}
