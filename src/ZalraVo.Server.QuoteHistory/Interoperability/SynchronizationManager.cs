/*
 * Copies bar and tick history between a local history store and an external provider or tick
 * sequence, once for each imported-to-local symbol pair in the map. The public methods only
 * capture their options in a delegate; the private methods build one importer or exporter per
 * mapped symbol and run that delegate on it. Bar import first narrows the local periodicities to
 * those derivable from the provider's periodicities, then builds one deduction tree that every
 * symbol shares. Tick import feeds every symbol's importer from one published sequence, so the
 * ticks are enumerated once.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using ZalraVo.Common.Time;
using ZalraVo.Server.Monitoring;
using ZalraVo.Server.QuoteHistory.Collections;
using ZalraVo.Server.QuoteHistory.Store;

#endregion

namespace ZalraVo.Server.QuoteHistory.Interoperability
{
    public class SynchronizationManager
    {
        /// <summary>
        /// Keys are provider-side symbols and values local symbols; each entry yields exactly one
        /// importer or exporter per call, in the dictionary's enumeration order.
        /// </summary>
        private readonly IDictionary<string, string> importedToLocalSymbolsMap;
        private readonly IDictionary<Periodicity, TimeInterval> localPeriodicities;
        private readonly IHistoryStore localHistoryStore;
        private readonly IMonitoringService monitoringService;
        private readonly ILogger log;


        public SynchronizationManager(IHistoryStore localHistoryStore, IDictionary<string, string> importedToLocalSymbolsMap, IDictionary<Periodicity, TimeInterval> localPeriodicities, IMonitoringService monitoringService)
        {
            this.localHistoryStore = localHistoryStore;
            this.monitoringService = monitoringService;
            this.localPeriodicities = localPeriodicities;
            this.importedToLocalSymbolsMap = importedToLocalSymbolsMap;
            // The logger is used only while building the bar deduction tree.
            log = monitoringService.GetLogger<SynchronizationManager>();
        }


        public void ImportBars(IHistoryProvider provider, bool overwriteExisting)
        {
            var action = new Action<BarHistoryImporter>(importer =>
            {
                importer.ImportHistoryBars(overwriteExisting);
            });

            ImportMetaBarsInternal(provider, action);
        }

        public void ImportBars(IHistoryProvider provider, DateTime fromInclusive, DateTime toInclusive, bool overwriteExisting)
        {
            Action<BarHistoryImporter> action = importer =>
            {
                importer.ImportHistoryBars(fromInclusive, toInclusive, overwriteExisting);
            };

            ImportMetaBarsInternal(provider, action);
        }

        /// <summary>
        /// Unlike import, export passes the full local periodicity map through without filtering it
        /// against the provider.
        /// </summary>
        public void ExportBars(IHistoryProvider provider, bool overrideExisting)
        {
            Action<BarHistoryExporter> action = exporter =>
            {
                exporter.ExportHistoryBars(overrideExisting);
            };

            ExportBarsToMetaInternal(provider, action);
        }

        public void ExportBars(IHistoryProvider provider, DateTime fromInclusive, DateTime toInclusive, bool overrideExisting)
        {
            Action<BarHistoryExporter> action = exporter =>
            {
                exporter.ExportHistoryBars(fromInclusive, toInclusive, overrideExisting);
            };

            ExportBarsToMetaInternal(provider, action);
        }


        public void ImportTicks(IEnumerable<FeedTick> ticks, DateTime startTime, DateTime endTime, bool overrideExisting)
        {
            ImportTicksInternal(ticks, importer => importer.ImportTicks(startTime, endTime, overrideExisting));
        }

        public void ImportTicks(IEnumerable<FeedTick> ticks, bool overrideExisting)
        {
            ImportTicksInternal(ticks, importer => importer.ImportTicks(overrideExisting));
        }


        private void ImportTicksInternal(IEnumerable<FeedTick> ticks, Action<TickHistoryImporter> importMethod)
        {
            // A null tick is appended after the supplied ticks. Publish turns the sequence into a
            // single shared source that emits nothing until Connect, so every importer created
            // below can attach first.
            var observable = ticks.Concat(EnumerableEx.Return<FeedTick>(null)).ToObservable().RaiseOnError().Publish();
            var importers = new List<TickHistoryImporter>(importedToLocalSymbolsMap.Count);

            try
            {
                foreach (var kvp in importedToLocalSymbolsMap)
                {
                    string importedSymbol = kvp.Key;
                    string localSymbol = kvp.Value;

                    var importer = new TickHistoryImporter(localHistoryStore, observable, localSymbol, importedSymbol, localPeriodicities, monitoringService);
                    importers.Add(importer);

                    // This runs while the published sequence is still unconnected, so any
                    // subscription set up here sees the ticks from the beginning.
                    importMethod(importer);
                }

                // Connect starts pushing the ticks to all subscribed importers; with
                // ToObservable's default scheduler this happens during Connect itself. The
                // connection is disposed as soon as the empty block ends.
                using (observable.Connect())
                {

                }
            }
            finally
            {
                // Runs even if a constructor, importMethod or the tick enumeration throws; only
                // the importers created so far are in the list, and each is disposed.
                for (int i = 0; i < importers.Count; i++)
                {
                    importers[i].Dispose();
                }
            }
        }

        private void ImportMetaBarsInternal(IHistoryProvider metaProvider, Action<BarHistoryImporter> importAction)
        {
            Periodicity[] importedPeriodicities = metaProvider.GetPeriodicities();

            log.Debug(() => "Creating periodicities deduction tree...");

            // A local periodicity is kept only if at least one imported periodicity can derive it;
            // the others are dropped and get no bars from this import.
            var usedLocalPeriodicities = localPeriodicities.Where(item => importedPeriodicities.Any(imported => item.Key.CanBeDerivedFrom(imported)))
                                 .ToDictionary(item => item.Key, item => item.Value);

            // Keeps only imported periodicities that feed at least one kept local periodicity, and
            // the set removes duplicates. Its union with the kept local keys forms the tree's
            // nodes.
            var joinedPeriodicities = new HashSet<Periodicity>(importedPeriodicities.Where(imported => usedLocalPeriodicities.Any(item => item.Key.CanBeDerivedFrom(imported))));
            var deductionTree = new PeriodicityDeductionTree(joinedPeriodicities.Union(usedLocalPeriodicities.Keys));

            foreach (var kvp in importedToLocalSymbolsMap)
            {
                string importedSymbol = kvp.Key;
                string localSymbol = kvp.Value;

                // Each symbol gets its own store chain factory, created with FxPriceType.None,
                // while the tree and periodicity sets are shared.
                var storeChainFactory = new BarChainStoreFactory(localHistoryStore, FxPriceType.None);
                var importer = new BarHistoryImporter(localSymbol, importedSymbol, usedLocalPeriodicities, joinedPeriodicities, deductionTree, metaProvider, storeChainFactory, monitoringService);

                importAction(importer);
            }
        }

        private void ExportBarsToMetaInternal(IHistoryProvider metaProvider, Action<BarHistoryExporter> exportAction)
        {
            foreach (var kvp in importedToLocalSymbolsMap)
            {
                string importedSymbol = kvp.Key;
                string localSymbol = kvp.Value;

                var storeChainFactory = new BarChainStoreFactory(localHistoryStore, FxPriceType.None);
                var exporter = new BarHistoryExporter(localSymbol, importedSymbol, localPeriodicities, metaProvider, storeChainFactory, monitoringService);

                exportAction(exporter);
            }
        }
    }
}
