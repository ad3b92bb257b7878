/*
 * Imports a symbol's bars from another history provider into the local bar chain stores and
 * rebuilds the periodicities derived from them. It walks the periodicity deduction tree from its
 * roots. For each node it deduces bars from the parent's store over the range the parent changed,
 * merges them with the bars imported for that periodicity and rewrites the chunk periods that
 * gained or changed bars. It then recurses into the children with the node's store and its own
 * changed range. Stores for periodicities missing from the local periodicity map only feed their
 * children and are emptied afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using ZalraVo.Common.Time;
using ZalraVo.Server.QuoteHistory.Collections;
using ZalraVo.Server.QuoteHistory.Store;
using ZalraVo.Server.Monitoring;

namespace ZalraVo.Server.QuoteHistory.Interoperability
{
    public class BarHistoryImporter
    {
        public BarHistoryImporter(
            string localSymbol,
            string importedSymbol,
            IDictionary<Periodicity, TimeInterval> originalPeriodicities,
            ISet<Periodicity> importedPeriodicities,
            PeriodicityDeductionTree periodicityDeductionTree,
            IHistoryProvider importedHistoryProvider,
            BarChainStoreFactory barsStoreFactory,
            IMonitoringService monitoringService)
        {
            this.localSymbol = localSymbol;
            this.importedSymbol = importedSymbol;
            this.originalPeriodicities = originalPeriodicities;
            this.importedPeriodicities = importedPeriodicities;
            deductionTree = periodicityDeductionTree;
            this.importedHistoryProvider = importedHistoryProvider;
            this.barChainStoreFactory = barsStoreFactory;
            logger = monitoringService.GetLogger<BarHistoryImporter>();
        }

        public void ImportHistoryBars(bool overwriteExisting)
        {
            // The default dates are ignored because restrictPeriod is false.
            ImportHistoryBars(false, default(DateTime), default(DateTime), overwriteExisting);
        }

        public void ImportHistoryBars(DateTime fromInclusive, DateTime toInclusive, bool overwriteExisting)
        {
            ImportHistoryBars(true, fromInclusive, toInclusive, overwriteExisting);
        }

        /// <summary>
        /// Chunk length for periodicities stored only during import: a month, the longest storage
        /// level a chunk period accepts. An interval missing from this table throws in GetPersister.
        /// </summary>
        private static readonly IDictionary<TimeInterval, TimeInterval> defaultPeriodicityStorePeriods = new Dictionary<TimeInterval, TimeInterval>
        {
            {TimeInterval.Day, TimeInterval.Month},
            {TimeInterval.Hour4, TimeInterval.Month},
            {TimeInterval.Hour, TimeInterval.Month},
            {TimeInterval.Minutes30, TimeInterval.Month},
            {TimeInterval.Minutes15, TimeInterval.Month},
            {TimeInterval.Minutes5, TimeInterval.Month},
            {TimeInterval.Minute, TimeInterval.Month},
            {TimeInterval.Tick, TimeInterval.Month}
        };
        private readonly IDictionary<Periodicity, TimeInterval> originalPeriodicities;
        private readonly ISet<Periodicity> importedPeriodicities;
        private readonly IHistoryProvider importedHistoryProvider;
        private readonly PeriodicityDeductionTree deductionTree;
        private readonly string localSymbol;
        private readonly string importedSymbol;
        private readonly BarChainStoreFactory barChainStoreFactory;
        private readonly ILogger logger;

        private void ImportHistoryBars(bool restrictPeriod, DateTime fromInclusive, DateTime toInclusive, bool overwriteExisting)
        {
            logger.Debug(() => importedSymbol + "->" + localSymbol + " import started.");

            Func<Periodicity, IEnumerable<HistoryBar>> importFactory;
            if (restrictPeriod)
            {
                importFactory = periodicity => importedHistoryProvider.GetHistoryBars(importedSymbol, periodicity, fromInclusive, toInclusive);
            }
            else
            {
                importFactory = periodicity => importedHistoryProvider.GetHistoryBars(importedSymbol, periodicity);
            }

            var primaryPeriodicities = deductionTree.Roots;
            foreach (var primaryPeriodicity in primaryPeriodicities)
            {
                // Roots have no parent store. Unrestricted, MaxValue..MinValue is an empty changed
                // range; restricted, the requested range becomes the root's starting changed
                // range, aligned to its periods.
                ImportPeriodicitiesRecursive(primaryPeriodicity, Periodicity.None, null, restrictPeriod ? fromInclusive : DateTime.MaxValue, restrictPeriod ? toInclusive : DateTime.MinValue, overwriteExisting, importFactory);
            }

            logger.Debug(() => importedSymbol + "->" + localSymbol + " import completed.");
        }

        private void ImportPeriodicitiesRecursive(Periodicity child, Periodicity parent, IChunkStore<ChainChunk<HistoryBar>> parentPersister, DateTime parentFirstChangedBarTime, DateTime parentLastChangedBarTime, bool overwriteExisting, Func<Periodicity, IEnumerable<HistoryBar>> importFactory)
        {
            logger.Info(() => "Importing " + child + " periodicity");

            var children = this.deductionTree.GetChildren(child);

            // MaxValue..MinValue is the empty range meaning nothing changed; it stays empty when
            // the parent range is empty.
            var childFirstChangedBarTime = DateTime.MaxValue;
            var childLastChangedBarTime = DateTime.MinValue;
            if (parentFirstChangedBarTime <= parentLastChangedBarTime)
            {
                // Both parent bounds are moved to the start of the child period that
                // GetPeriodStartTime gives for them.
                childFirstChangedBarTime = child.GetPeriodStartTime(parentFirstChangedBarTime);
                childLastChangedBarTime = child.GetPeriodStartTime(parentLastChangedBarTime);
            }

            var derivedBars = GetDerivedBars(child, parent, parentPersister, childFirstChangedBarTime, childLastChangedBarTime);
            // Only periodicities listed as imported are requested from the provider; the others
            // are built solely from the parent.
            var importedBars = this.importedPeriodicities.Contains(child) ? importFactory(child) : Enumerable.Empty<HistoryBar>();
            // Derived bars are always Persistent, while imported bars are Persistent only when
            // overwriteExisting is set. This decides which merge pass in MergeToFiles they go
            // through against the stored bars.
            var bars = EnumerableExtensions.MergeByKeyOrder(
                derivedBars.Select(bar => new HistoryBarExt { Bar = bar, Persistent = true }),
                importedBars.Select(bar => new HistoryBarExt { Bar = bar, Persistent = overwriteExisting }),
                false,
                barExt => barExt.Bar.Time
            );

            using (var persister = this.GetPersister(child))
            {
                // If MergeToFiles writes anything, it replaces the range bounds with the first and
                // last new bar times. Otherwise the aligned parent range is kept and is still
                // passed to the children.
                MergeToFiles(persister, bars, child, ref childFirstChangedBarTime, ref childLastChangedBarTime);

                if (childFirstChangedBarTime <= childLastChangedBarTime)
                {
                    logger.Debug(() => "First changed bar time: " + childFirstChangedBarTime.ToString(child.Interval) + ". Last changed bar time: " + childLastChangedBarTime.ToString(child.Interval));
                }
                else
                {
                    logger.Debug(() => "No bar has beeen changed");
                }

                foreach (var descendant in children)
                {
                    // Children read this persister as their parent store, so they must run while
                    // it is open and before its chunks are deleted below.
                    this.ImportPeriodicitiesRecursive(descendant, child, persister, childFirstChangedBarTime, childLastChangedBarTime, overwriteExisting, importFactory);
                }

                // A periodicity missing from the local map is stored at the default depth only to
                // feed its children, and its chunks are removed once they are done.
                if (!originalPeriodicities.ContainsKey(child))
                {
                    logger.Info(() => "Deleting " + child + " periodicity");
                    // Walking the ids from the last one down keeps each index valid if Delete
                    // removes entries from Ids.
                    for (var i = persister.Ids.Count - 1; i >= 0; i--)
                    {
                        persister.Delete(persister.Ids[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Pairs a bar with its merge pass in MergeToFiles: Persistent bars are merged into the
        /// stored ones with flag true, the others with flag false.
        /// </summary>
        private struct HistoryBarExt
        {
            public HistoryBar Bar { get; set; }

            public bool Persistent { get; set; }
        }

        private static void MergeToFiles(IChunkStore<ChainChunk<HistoryBar>> barsStore, IEnumerable<HistoryBarExt> bars, Periodicity periodicity, ref DateTime firstChangedBarTime, ref DateTime lastChangedBarTime)
        {
            bool isFirstChangedBarTimeSet = false;

            // SplitByPeriods starts a new group whenever the next bar falls in a different chunk
            // period, so the input must be ordered by time. The key-order merge in the caller
            // provides that order.
            var splittedBars = BarHistoryImporter.SplitByPeriods(bars, barsStore.StorageLevel);
            foreach (var barFileWrapper in splittedBars)
            {
                var chunkPeriod = barFileWrapper.Key;
                var bw = barFileWrapper.Value;

                // Reads every stored bar of the chunk period, from StartsAt inclusive to EndsAt
                // exclusive.
                var existingBars = barsStore.Enumerate(periodicity, ascending: true, startFrom: chunkPeriod.StartsAt, takeWhile: barTime => barTime < chunkPeriod.EndsAt)
                    .ToArray();

                var combinedBars = existingBars
                    .MergeByKeyOrder(bw.Where(barWrapper => barWrapper.Persistent).Select(wrapper => wrapper.Bar), true, x => x.Time)
                    .MergeByKeyOrder(bw.Where(barWrapper => !barWrapper.Persistent).Select(wrapper => wrapper.Bar), false, x => x.Time)
                    .ToArray();

                // Except compares bars with HistoryBar's equality and drops duplicates. A
                // non-empty result means the period gained or changed at least one bar, and
                // periods without such bars are not rewritten.
                var newBars = combinedBars.Except(existingBars).ToArray();

                if (newBars.Length > 0)
                {
                    // The first changed time comes from the earliest period with changes and the
                    // last from the latest, so together they span all writes.
                    if (!isFirstChangedBarTimeSet)
                    {
                        isFirstChangedBarTimeSet = true;
                        firstChangedBarTime = newBars.First().Time;
                    }
                    lastChangedBarTime = newBars.Last().Time;

                    byte chunkIndex = 0;
                    // The whole combined period is rewritten in slices of 32767 bars
                    // (ushort.MaxValue / 2), indexed from 0. For example, 70000 bars give chunks
                    // 0, 1 and 2 holding 32767, 32767 and 4466 bars.
                    foreach (var chunkBars in combinedBars.Buffer(ushort.MaxValue / 2))
                    {
                        var chunkId = new ChunkId(chunkPeriod, chunkIndex);
                        var chunk = new ChainChunk<HistoryBar>(chunkId, chunkBars);
                        barsStore.Write(chunk);
                        chunkIndex++;
                    }
                }
            }
        }

        private IChunkStore<ChainChunk<HistoryBar>> GetPersister(Periodicity periodicity)
        {
            // Original periodicities keep their configured depth; the others take it from the
            // default table by their interval.
            var storePeriodicityDepth = originalPeriodicities.ContainsKey(periodicity) ?
                originalPeriodicities[periodicity] :
                defaultPeriodicityStorePeriods[periodicity.Interval];

            return barChainStoreFactory.GetBarChainStore(localSymbol, periodicity, storePeriodicityDepth);
        }

        private static IEnumerable<KeyValuePair<ChunkPeriod, IList<HistoryBarExt>>> SplitByPeriods(IEnumerable<HistoryBarExt> source, TimeInterval storageInterval)
        {
            return source.BufferUntilChanged(item => ChunkPeriod.Create(item.Bar.Time, storageInterval));
        }

        private IEnumerable<HistoryBar> GetDerivedBars(Periodicity child, Periodicity parent, IChunkStore<ChainChunk<HistoryBar>> parentPersister, DateTime childStartBarTime, DateTime childEndBarTime)
        {
            // Roots, whose parent is None, and children whose parent changed nothing derive no
            // bars.
            if (parent != Periodicity.None && childStartBarTime <= childEndBarTime)
            {
                // Adding the child periodicity to the last changed child start gives an exclusive
                // bound, so parent bars for the whole last child period are read.
                var stopTime = childEndBarTime + child;

                return parentPersister
                    .Enumerate(parent, ascending: true, startFrom: childStartBarTime, takeWhile: barTime => barTime < stopTime)
                    .Deduce(child);
            }

            return Enumerable.Empty<HistoryBar>();
        }
    }
}
