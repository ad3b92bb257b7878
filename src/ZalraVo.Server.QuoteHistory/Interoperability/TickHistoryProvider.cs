/*
 * Serves bars for one price side from the local plain tick store. Each stored tick becomes a bar
 * at its best bid or ask price with volume one, and Deduce combines these into the requested
 * periodicity. Only periodicities given at construction are accepted, and writing bars throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using ZalraVo.Common.Time;
using ZalraVo.Server.QuoteHistory.Collections;
using ZalraVo.Server.QuoteHistory.Engine;
using ZalraVo.Server.QuoteHistory.Serialization;
using ZalraVo.Server.QuoteHistory.Store;

namespace ZalraVo.Server.QuoteHistory.Interoperability
{

    public class TickHistoryProvider : IHistoryProvider
    {
        private readonly IHistoryStore historyStore;
        private readonly FxPriceType priceType;
        private readonly Periodicity[] supportedPeriodicities;

        public TickHistoryProvider(IEnumerable<Periodicity> supportedPeriodicities, IHistoryStore historyStore, FxPriceType priceType)
        {
            this.historyStore = historyStore;
            this.priceType = priceType;
            // Copied once; GetPeriodicities hands out this same array.
            this.supportedPeriodicities = supportedPeriodicities.ToArray();
        }

        public Periodicity[] GetPeriodicities()
        {
            return supportedPeriodicities;
        }
        public IEnumerable<HistoryBar> GetHistoryBars(string symbol, Periodicity periodicity)
        {
            ValidatePeriodicity(periodicity);
            // Start MaxValue and end MinValue select the unbounded branch of
            // GetHistoryBarsInternal.
            return GetHistoryBarsInternal(symbol, periodicity, DateTime.MaxValue, DateTime.MinValue);
        }

        public IEnumerable<HistoryBar> GetHistoryBars(string symbol, Periodicity periodicity, DateTime fromInclusive, DateTime toInclusive)
        {
            ValidatePeriodicity(periodicity);
            // Equal bounds are allowed and yield the period containing that time.
            if (!(fromInclusive <= toInclusive))
            {
                throw new ArgumentException("toInclusive should be greater or equal to fromInclusive", "toInclusive");
            }

            return GetHistoryBarsInternal(symbol, periodicity, fromInclusive, toInclusive);
        }

        public void UpdateHistoryBars(string symbol, Periodicity periodicity, IEnumerable<HistoryBar> historyBars, bool overwriteExisting)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// An iterator: the stores open at the first MoveNext and close when enumeration ends or is
        /// disposed, so callers must finish or dispose it.
        /// </summary>
        private IEnumerable<HistoryBar> GetHistoryBarsInternal(string symbol, Periodicity child, DateTime fromInclusive, DateTime toInclusive)
        {
            using (var symbolStore = historyStore.CreateSymbolHistoryStore(symbol))
            using (var fileStore = symbolStore.CreateTickStore(false, TimeInterval.Day))
            {
                var ticksStore = new ChainStore<TickValue, TickValueList>(fileStore, FeedTickFormatter.Instance, "ticks", false);
                IEnumerable<TickValue> ticks;
                if (fromInclusive <= toInclusive)
                {
                    // Both bounds widen to whole periods; for a one-minute periodicity, 10:00:30
                    // to 10:05:10 reads ticks from 10:00:00 up to but not including 10:06:00.
                    DateTime fromMinute = child.GetPeriodStartTime(fromInclusive);
                    DateTime toMinute = child.GetPeriodStartTime(toInclusive);
                    var stopTime = toMinute + (TimeSpan)child;
                    ticks = ticksStore.Enumerate(TickHistory.TickPeriodicity, true, fromMinute, tickTime => tickTime < stopTime);
                }
                else
                {
                    // Start after end means no range, so every stored tick is read.
                    ticks = ticksStore.Enumerate(TickHistory.TickPeriodicity, true);
                }
                var bars = ticks.Select(ConvertTick);
                var deducedBars = bars.Deduce(child);
                foreach (var bar in deducedBars)
                {
                    yield return bar;
                }
            }
        }

        private void ValidatePeriodicity(Periodicity periodicity)
        {
            if (!supportedPeriodicities.Contains(periodicity))
                throw new ArgumentOutOfRangeException("periodicity", periodicity, "Periodicity is not supported.");
        }

        private HistoryBar ConvertTick(TickValue tick)
        {
            // Only the best price of the chosen side is used; each tick adds one unit of volume.
            var record = priceType == FxPriceType.Bid ? tick.BestBid : tick.BestAsk;
            return new HistoryBar(tick.Time, record.Price) { Volume = 1 };
        }
    }

}
