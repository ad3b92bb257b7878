/*
 * Copies a symbol's locally stored bars into another history provider, one provider periodicity at
 * a time. The constructor keeps only the local periodicities that can feed some provider
 * periodicity, and the provider periodicities that some kept local one can feed, so every exported
 * periodicity has a source. Each export builds a reader over the local bar chain store, optionally
 * bounded by an inclusive time range. It reads from the greatest usable local periodicity, deduces
 * the target periodicity when the two differ and hands the bars to the provider.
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
    public class BarHistoryExporter
    {
        public BarHistoryExporter(
            string localSymbol,
            string metaSymbol,
            IDictionary<Periodicity, TimeInterval> originalPeriodicities,
            IHistoryProvider metaProvider,
            BarChainStoreFactory barsStoreFactory,
            IMonitoringService monitoringService)
        {
            this.localSymbol = localSymbol;
            this.metaSymbol = metaSymbol;
            this.metaProvider = metaProvider;
            this.barsStoreFactory = barsStoreFactory;

            metaPeriodicities = metaProvider.GetPeriodicities();

            this.originalPeriodicities = originalPeriodicities
                .Where(item => metaPeriodicities.Any(metaPeriodicity => metaPeriodicity.CanBeDerivedFrom(item.Key)))
                .ToDictionary(
                    item => item.Key,
                    item => item.Value
                );
            // This second filter runs against the already reduced local map, so every provider
            // periodicity kept here has at least one source, and the Max call in ExportPeriodicity
            // never sees an empty set.
            metaPeriodicities = metaPeriodicities
                .Where(metaPeriodicity => this.originalPeriodicities.Any(item => metaPeriodicity.CanBeDerivedFrom(item.Key)))
                .ToArray();
            // Sorting makes ExportSymbol export the periodicities in ascending order of
            // Periodicity's comparison.
            Array.Sort(metaPeriodicities);

            logger = monitoringService.GetLogger<BarHistoryExporter>();
        }

        public void ExportHistoryBars(bool overwriteExistingBars)
        {
            // MaxValue to MinValue is an inverted range, which ExportHistoryBarsInternal treats as
            // having no bounds, so every stored bar is read.
            this.ExportHistoryBarsInternal(DateTime.MaxValue, DateTime.MinValue, overwriteExistingBars);
        }

        public void ExportHistoryBars(DateTime fromInclusive, DateTime toInclusive, bool overwriteExistingBars)
        {
            this.ExportHistoryBarsInternal(fromInclusive, toInclusive, overwriteExistingBars);
        }

        /// <summary>
        /// Holds only the local periodicities from which at least one provider periodicity can be
        /// derived. Its keys are the candidate sources in ExportPeriodicity, and its values give
        /// the store depth passed to the store factory.
        /// </summary>
        private readonly IDictionary<Periodicity, TimeInterval> originalPeriodicities;

        private void ExportHistoryBarsInternal(DateTime fromInclusive, DateTime toInclusive, bool overwriteExistingBars)
        {
            Func<string, Periodicity, IEnumerable<HistoryBar>> historyBarsFactory;
            // Only an inverted range (from later than to) selects the unbounded reader; a range
            // with from equal to to still reads the bars at that single time.
            if (fromInclusive <= toInclusive)
            {
                historyBarsFactory = (symbol, periodicity) =>
                {
                    var originalPeriodicity = this.originalPeriodicities[periodicity];

                    // The bars are read into a list before the store is disposed on return.
                    using (var barsStore = barsStoreFactory.GetBarChainStore(symbol, periodicity, originalPeriodicity))
                    {
                        // Enumeration starts at fromInclusive and stops at the first bar later
                        // than toInclusive, so both ends of the range are included.
                        return barsStore.Enumerate(
                            periodicity,
                            true,
                            fromInclusive,
                            barTime => barTime <= toInclusive
                        ).ToList();
                    }
                };
            }
            else
            {
                historyBarsFactory = (symbol, periodicity) =>
                {
                    using (var barsStore = barsStoreFactory.GetBarChainStore(symbol, periodicity, this.originalPeriodicities[periodicity]))
                    {
                        return barsStore.Enumerate(periodicity, true).ToList();
                    }
                };
            }

            this.ExportSymbol(overwriteExistingBars, historyBarsFactory);
        }

        private readonly string localSymbol;
        private readonly string metaSymbol;
        private readonly IHistoryProvider metaProvider;
        private readonly BarChainStoreFactory barsStoreFactory;
        private readonly ILogger logger;
        private readonly Periodicity[] metaPeriodicities;

        private void ExportSymbol(bool overwriteExistingBars, Func<string, Periodicity, IEnumerable<HistoryBar>> historyBarsFactory)
        {
            logger.Debug(() => localSymbol + "->" + metaSymbol + " export started.");

            foreach (var periodicity in metaPeriodicities)
            {
                this.ExportPeriodicity(periodicity, overwriteExistingBars, historyBarsFactory);
            }

            logger.Debug(() => localSymbol + "->" + metaSymbol + " export completed.");
        }

        private void ExportPeriodicity(Periodicity periodicity, bool overwriteExistingBars, Func<string, Periodicity, IEnumerable<HistoryBar>> historyBarsFactory)
        {
            logger.Info(() => "Exporting " + periodicity + " periodicity");

            // Among the local periodicities the target can be derived from, the greatest by
            // Periodicity's ordering is read. Filtering in the constructor keeps this set
            // non-empty.
            var deducingPeriodicity = originalPeriodicities.Keys.Where(periodicity.CanBeDerivedFrom).Max();
            var bars = historyBarsFactory(localSymbol, deducingPeriodicity);
            // When the chosen source already equals the target, the bars are passed on without
            // deduction.
            if (deducingPeriodicity != periodicity)
            {
                bars = bars.Deduce(periodicity);
            }

            metaProvider.UpdateHistoryBars(metaSymbol, periodicity, bars, overwriteExistingBars);
        }
    }
}
