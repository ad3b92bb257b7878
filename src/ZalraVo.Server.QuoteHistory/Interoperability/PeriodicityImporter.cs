/*
 * Keeps the stored bars of one symbol and periodicity up to date by combining bars deduced from a
 * parent importer with bars from an import provider. Both streams are merged in time order and
 * grouped by storage chunk period. Each group is merged with the bars already stored for that
 * chunk and written back. The added or changed bars are published through BarChanged for child
 * importers, and the pipeline runs from construction until Dispose.
 */
using System.Linq;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalraVo.Common.Time;
using ZalraVo.Server.QuoteHistory.Collections;
using ZalraVo.Server.QuoteHistory.Store;
using System.Reactive.Concurrency;

namespace ZalraVo.Server.QuoteHistory.Interoperability
{
    public partial class PeriodicityImporter :IDisposable
    {
        private readonly PeriodicityImporter parent;
        private readonly string symbol;
        private readonly HistoryBarReader parentHistoryBarReader;
        private readonly Periodicity periodicity;
        private readonly TimeInterval historyPeriodicity;
        private readonly bool overwriteExisting;
        private readonly IHistoryProvider importProvider;

        private readonly IChunkStore<ChainChunk<HistoryBar>> barsStore;
        private readonly ISubject<HistoryBar> barChanged;
        private readonly IDisposable subscription;

        public PeriodicityImporter(PeriodicityImporter parent,
            string symbol,
            Periodicity periodicity,
            TimeInterval historyPeriodicity,
            IDictionary<Periodicity, TimeInterval> periodicities,
            bool overwriteExisting,
            BarChainStoreFactory barsStoreFactory,
            IHistoryProvider importProvider)
        {
            this.parent = parent;
            this.symbol = symbol;

            this.periodicity = periodicity;
            this.historyPeriodicity = historyPeriodicity;

            this.overwriteExisting = overwriteExisting;
            this.importProvider = importProvider;

            this.barsStore = barsStoreFactory.GetBarChainStore(symbol, periodicity, historyPeriodicity);
            this.parentHistoryBarReader = parent.CreateHistoryBarReader();

            this.barChanged = new Subject<HistoryBar>();

            var barChangedObervable = CreateBarChangedObservable();

            // Connecting once lets all BarChanged subscribers share a single run of the pipeline.
            // The subject does not replay, so a subscriber added later sees only bars that change
            // after it subscribes.
            subscription = barChangedObervable.Multicast(barChanged).Connect();
        }

        private IObservable<HistoryBar> CreateBarChangedObservable()
        {
            return CreateDeducedWithImportedBarObservable()
                .BufferUntilChanged(barExt => ChunkPeriod.Create(barExt.Bar.Time, historyPeriodicity))
                .SelectMany(buffer => MergeWithPersistedAndSave(buffer.Key, buffer.Value));
        }

        private IObservable<HistoryBarWrapper> CreateDeducedWithImportedBarObservable()
        {
            // Deduced bars may always overwrite stored bars, but imported ones only when
            // overwriteExisting is set. The merge orders both streams by bar time.
            return CreateDeducedBarObservable()
                .Select(bar => new HistoryBarWrapper {Bar = bar, Persistent = true})
                .OrderedMerge(GetImportedBars().Select(bar => new HistoryBarWrapper {Bar = bar, Persistent = overwriteExisting}),
                    false, (x, y) => x.Bar.Time.CompareTo(y.Bar.Time));
        }

        private IEnumerable<HistoryBar> GetImportedBars()
        {
            return importProvider.GetHistoryBars(symbol, periodicity);
        }

        private IObservable<HistoryBar> CreateDeducedBarObservable()
        {
            // Each parent bar is mapped to the start of this periodicity's period containing it,
            // and consecutive repeats are dropped. For each remaining start, the parent's stored
            // bars of that period are read and deduced. This works because the parent writes a
            // chunk before it emits the changed bars.
            return parent.BarChanged
                .Select(bar => periodicity.GetPeriodStartTime(bar.Time))
                .DistinctUntilChanged()
                .Shift()
                .SelectMany(barTime =>
                    {
                        var parentPeriodicityBars = parentHistoryBarReader.GetHistoryBars(barTime, periodicity);
                        return parentPeriodicityBars.Deduce(periodicity);
                    });
        }

        public Periodicity Periodicity
        {
            get { return periodicity; }
        }

        public IObservable<HistoryBar> BarChanged
        {
            get { return this.barChanged.AsObservable(); }
        }

        public void Dispose()
        {
            // The subscription is disposed before the store so the pipeline stops writing before
            // the store goes away.
            subscription.Dispose();
            barsStore.Dispose();
        }

        /// <summary>
        /// Persistent marks a bar that may replace a stored bar with the same time.
        /// </summary>
        private struct HistoryBarWrapper
        {
            public HistoryBar Bar { get; set; }
            public bool Persistent { get; set; }
        }

        private IEnumerable<HistoryBar> MergeWithPersistedAndSave(ChunkPeriod chunkPeriod, IList<HistoryBarWrapper> bars)
        {
            if (bars.Count == 0) 
                return Enumerable.Empty<HistoryBar>();

            var persisted = barsStore.Enumerate(periodicity, true, chunkPeriod.StartsAt, barTime => barTime < chunkPeriod.EndsAt).ToArray();

            var importDelta = bars.Where(barWrapper => barWrapper.Persistent).Select(wrapper => wrapper.Bar);
                
            // Overwriting bars are merged over the stored ones first; non-persistent bars are
            // merged afterwards, with the flag set to false, so they only fill times not yet present.
            var persistent = persisted.MergeByKeyOrder(importDelta, true, x => x.Time);

            var barDelta = bars.Where(barWrapper => !barWrapper.Persistent).Select(wrapper => wrapper.Bar);

            var merged = persistent.MergeByKeyOrder(barDelta, false, x => x.Time).ToArray();

            // An unchanged chunk is neither rewritten nor reported.
            if (merged.SequenceEqual(persisted))
                return Enumerable.Empty<HistoryBar>();

            byte chunkIndex = 0;

            // Merged bars are written in pieces of at most short.MaxValue (32767) bars, numbered
            // from 0. For example, 70000 bars become chunks 0, 1 and 2 holding 32767, 32767 and
            // 4466 bars.
            foreach (var chunkBars in merged.Buffer(short.MaxValue))
            {
                var chunkId = new ChunkId(chunkPeriod, chunkIndex);
                barsStore.Write(new ChainChunk<HistoryBar>(chunkId, chunkBars));
                chunkIndex++;
            }

            // Reports the bars that are new or differ from the stored ones. The writes above have
            // already happened, because this method is not an iterator.
            return merged.Except(persisted);
        }
    }
}
