/*
 * Tests that move history into and out of a SQLite store without a running manager. A
 * SynchronizationManager imports and exports bars through an in-memory IHistoryProvider and
 * imports ticks under a symbol map. A BulkHistoryWriter imports, removes and rebuilds ticks and
 * bars. A TickHistoryProvider serves bars built from stored ticks. Each test writes through one of
 * these jobs into a fresh Store fixture, then opens a HistoryManager on the same folder and
 * compares what it serves with bars regrouped in memory by Store.Bars. The periodicity deduction
 * tree is checked on its own, with no store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using ZalraVo.Common.Time;
using ZalraVo.Server.QuoteHistory.Interoperability;

namespace ZalraVo.Server.QuoteHistory.Tests
{
    /// <summary>
    /// Import, export and rebuild jobs on a closed store, read back through a HistoryManager.
    /// </summary>
    public class InteropTests
    {
        /// <summary>
        /// Bars kept per symbol and periodicity; an update merges by time.
        /// </summary>
        private sealed class Provider : IHistoryProvider
        {
            /// <summary>
            /// Keyed by symbol, a space and the periodicity's ToString, e.g. "META H1"; the tests
            /// read exported bars straight from here.
            /// </summary>
            public readonly Dictionary<string, List<HistoryBar>> Bars = new Dictionary<string, List<HistoryBar>>();
            private readonly Periodicity[] periodicities;

            public Provider(params Periodicity[] periodicities) { this.periodicities = periodicities; }

            public Periodicity[] GetPeriodicities() { return periodicities; }

            public IEnumerable<HistoryBar> GetHistoryBars(string symbol, Periodicity periodicity)
            {
                // The full DateTime range, so every stored bar passes the inclusive filter.
                return GetHistoryBars(symbol, periodicity, DateTime.MinValue, DateTime.MaxValue);
            }

            public IEnumerable<HistoryBar> GetHistoryBars(string symbol, Periodicity periodicity, DateTime fromInclusive, DateTime toInclusive)
            {
                List<HistoryBar> bars;
                // Both bounds are inclusive. An unknown key yields an empty sequence rather than
                // throwing, which lets UpdateHistoryBars start from nothing.
                return Bars.TryGetValue(symbol + " " + periodicity, out bars) ? bars.Where(b => b.Time >= fromInclusive && b.Time <= toInclusive) : Enumerable.Empty<HistoryBar>();
            }

            public void UpdateHistoryBars(string symbol, Periodicity periodicity, IEnumerable<HistoryBar> historyBars, bool overwriteExisting)
            {
                // Merges by bar time: with overwriteExisting false an existing bar wins, otherwise
                // the incoming one replaces it.
                var all = GetHistoryBars(symbol, periodicity).ToDictionary(b => b.Time);
                foreach (var bar in historyBars)
                    if (overwriteExisting || !all.ContainsKey(bar.Time))
                        all[bar.Time] = bar;
                // The merged set replaces the list in time order, so later reads are ascending
                // whatever order the updates came in.
                Bars[symbol + " " + periodicity] = all.Values.OrderBy(b => b.Time).ToList();
            }
        }

        /// <summary>
        /// Maps the provider-side name, META by default, to the store's symbol, so imported bars
        /// land under Store.Symbol and exports go back out under META.
        /// </summary>
        private static Dictionary<string, string> Map(string imported = "META")
        {
            return new Dictionary<string, string> { { imported, Store.Symbol } };
        }

        /// <summary>
        /// With keepMinutes false only H1 is kept locally, so the provider's M1 bars serve just to
        /// derive H1. Either way the exported H1 must equal the hourly regrouping of the imported
        /// minutes.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ImportsBarsFromAProviderAndExportsThemWithDerivedPeriodicities(bool keepMinutes)
        {
            using (var store = new Store())
            {
                // 900 ticks 20 seconds apart span 5 hours at three ticks a minute. That gives 300
                // M1 bars from 10:00 to 14:59 and 5 H1 bars.
                var bars = Store.Bars(Store.Ticks(900, 20), Store.M1, FxPriceType.Bid);
                var provider = new Provider(Store.M1);
                provider.UpdateHistoryBars("META", Store.M1, bars, true);
                var local = keepMinutes ? store.Periodicities : new Dictionary<Periodicity, TimeInterval> { { Store.H1, TimeInterval.Day } };
                var manager = new SynchronizationManager(store.History, Map(), local, Store.Monitoring);
                manager.ImportBars(provider, true);

                var exported = new Provider(Store.M1, Store.H1);
                manager.ExportBars(exported, true);
                Assert.Equal(Store.Bars(bars, Store.H1), exported.Bars["META H1"]);
                // A provider periodicity not kept here is stored only while the local ones are
                // derived from it.
                using (var minutes = new BarChainStoreFactory(store.History, FxPriceType.None).GetBarChainStore(Store.Symbol, Store.M1, keepMinutes ? TimeInterval.Day : TimeInterval.Month))
                    Assert.Equal(keepMinutes, minutes.Ids.Any());
                // Without local minutes no M1 bars are exported, so the minute and range checks
                // below do not apply.
                if (!keepMinutes)
                    return;
                Assert.Equal(bars, exported.Bars["META M1"]);

                // Within a range only the bars in it are imported and exported.
                provider.UpdateHistoryBars("META", Store.M1, bars.Select(b => { b.Close += 1; return b; }), true);
                // Only minutes 10 and 11 are re-imported with the raised close, since both bounds
                // are inclusive. The export over the first 20 minutes then overwrites the exported
                // copies of those bars.
                manager.ImportBars(provider, Store.Start.AddMinutes(10), Store.Start.AddMinutes(11), true);
                manager.ExportBars(exported, Store.Start, Store.Start.AddMinutes(20), true);
                // Indexes 10 and 11 are the bars starting at minutes 10 and 11. Every other
                // exported bar must keep its first close.
                Assert.Equal(bars.Select((b, i) => i == 10 || i == 11 ? b.Close + 1 : b.Close), exported.Bars["META M1"].Select(b => b.Close));
            }
        }

        /// <summary>
        /// 600 ticks five minutes apart span 50 hours from Start, crossing three days, so several
        /// daily chunks and their rebuilt bars are involved. The ticks are imported as META and
        /// must be served under Store.Symbol at both depths.
        /// </summary>
        [Fact]
        public void ImportedTicksAreServedWithRebuiltBars()
        {
            using (var store = new Store())
            {
                var ticks = Store.Ticks(600, 300, null, "META");
                new SynchronizationManager(store.History, Map(), store.Periodicities, Store.Monitoring).ImportTicks(ticks, true);

                var manager = store.Open();
                store.AssertServes(manager, ticks, false);
                store.AssertServes(manager, ticks, true);
            }
        }

        /// <summary>
        /// Rebuilding in a separate call, over the first to last tick time, must give the same
        /// served history as the combined import-and-rebuild.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BulkImportsTicksAndRebuildsBars(bool rebuildApart)
        {
            using (var store = new Store())
            {
                var ticks = Store.Ticks(600, 300);
                var writer = new BulkHistoryWriter(store.History, store.Periodicities, Store.Monitoring);
                if (rebuildApart)
                {
                    writer.ImportTicks(ticks, true, true);
                    writer.RebuildBarsFromTicks(Store.Symbol, true, ticks[0].Time, ticks.Last().Time);
                }
                else
                    writer.ImportTicksAndRebuild(ticks, true, true);

                store.AssertServes(store.Open(), ticks, true);
            }
        }

        [Fact]
        public void BulkRebuildsTheBarsOfTheGivenPriceType()
        {
            using (var store = new Store())
            {
                var ticks = Store.Ticks(600, 300);
                var writer = new BulkHistoryWriter(store.History, store.Periodicities, Store.Monitoring);
                writer.ImportTicks(ticks, true, true);
                // Only the ask H1 bars are rebuilt, so only those are checked.
                writer.RebuildBarsFromTicks(Store.Symbol, true, ticks[0].Time, ticks.Last().Time, new[] { Store.H1 }, FxPriceType.Ask);

                Assert.Equal(Store.Bars(ticks, Store.H1, FxPriceType.Ask), store.Open().QueryBarHistory(Store.End, 1000, Store.Symbol, "H1", FxPriceType.Ask).Items);
            }
        }

        /// <summary>
        /// The rebuild starts at 10:30, inside the 10:00 hour. The served H1 bar for that hour must
        /// still include the ticks from 10:00 on, not just those after the cut.
        /// </summary>
        [Fact]
        public void BulkRebuildFromInsideABarKeepsThatBarWhole()
        {
            using (var store = new Store())
            {
                var ticks = Store.Ticks(600, 300);
                var writer = new BulkHistoryWriter(store.History, store.Periodicities, Store.Monitoring);
                writer.ImportTicksAndRebuild(ticks, true, true);
                writer.RebuildBarsFromTicks(Store.Symbol, true, Store.Start.AddMinutes(30), ticks.Last().Time);

                store.AssertServes(store.Open(), ticks, true);
            }
        }

        /// <summary>
        /// Overwrite false leaves bars 0 and 1 as imported, while overwrite true replaces bars 2
        /// and 3. expected is built to match, and H1 rebuilt from the stored M1 must equal its
        /// hourly regrouping.
        /// </summary>
        [Fact]
        public void BulkImportsBarsOverwritingOnlyWhenAskedAndRebuildsFromThem()
        {
            using (var store = new Store())
            {
                var bars = Store.Bars(Store.Ticks(900, 20), Store.M1, FxPriceType.Ask);
                var changed = bars.Select(b => { b.Close += 1; return b; }).ToArray();
                var writer = new BulkHistoryWriter(store.History, store.Periodicities, Store.Monitoring);
                writer.ImportBars(Store.Symbol, Store.M1, FxPriceType.Ask, bars, true);
                writer.ImportBars(Store.Symbol, Store.M1, FxPriceType.Ask, changed.Take(2), false);
                writer.ImportBars(Store.Symbol, Store.M1, FxPriceType.Ask, changed.Skip(2).Take(2), true);
                var expected = bars.Take(2).Concat(changed.Skip(2).Take(2)).Concat(bars.Skip(4)).ToArray();
                writer.RebuildBarsFromBars(Store.Symbol, FxPriceType.Ask, bars[0].Time, bars.Last().Time, Store.M1);

                var manager = store.Open();
                Assert.Equal(expected, manager.QueryBarHistory(Store.End, 1000, Store.Symbol, "M1", FxPriceType.Ask).Items);
                Assert.Equal(Store.Bars(expected, Store.H1), manager.QueryBarHistory(Store.End, 1000, Store.Symbol, "H1", FxPriceType.Ask).Items);
            }
        }

        /// <summary>
        /// RemoveTicks gets its bounds as to then from, yet the assertions expect the same ticks
        /// gone as with from first. Both bounds are inclusive: ticks from 23:00 on the first day
        /// through 02:00 on the third are removed. Only the bid H1 bars are removed and checked.
        /// </summary>
        [Fact]
        public void BulkRemovesTicksAndBarsInARange()
        {
            using (var store = new Store())
            {
                var ticks = Store.Ticks(600, 300);
                var writer = new BulkHistoryWriter(store.History, store.Periodicities, Store.Monitoring);
                writer.ImportTicksAndRebuild(ticks, false, true);
                DateTime from = Store.Start.AddHours(13), to = Store.Start.AddHours(40);
                writer.RemoveTicks(Store.Symbol, false, to, from);
                writer.RemoveBars(Store.Symbol, from, to, Store.H1, FxPriceType.Bid);

                // Opened without level 2, matching the top-of-book import above.
                var manager = store.Open(false);
                var kept = ticks.Where(t => t.Time < from || t.Time > to).ToArray();
                Assert.Equal(kept.Select(t => t.GetValue(false)), manager.QueryTickHistory(Store.End, 1000, Store.Symbol, false).Items);
                Assert.Equal(Store.Bars(ticks, Store.H1, FxPriceType.Bid).Where(b => b.Time < from || b.Time > to), manager.QueryBarHistory(Store.End, 1000, Store.Symbol, "H1", FxPriceType.Bid).Items);
            }
        }

        /// <summary>
        /// from is midnight of the second day and to is the last tick of time before the next
        /// midnight, so one whole day of ticks is removed. Rebuilding the same range must leave no
        /// bars for that day rather than keep the old ones.
        /// </summary>
        [Fact]
        public void BulkRebuildAfterRemovingADayOfTicksDropsItsBars()
        {
            using (var store = new Store())
            {
                var ticks = Store.Ticks(600, 300);
                var writer = new BulkHistoryWriter(store.History, store.Periodicities, Store.Monitoring);
                writer.ImportTicksAndRebuild(ticks, false, true);
                DateTime from = Store.Start.Date.AddDays(1), to = from.AddDays(1).AddTicks(-1);
                writer.RemoveTicks(Store.Symbol, false, from, to);
                writer.RebuildBarsFromTicks(Store.Symbol, false, from, to);

                store.AssertServes(store.Open(false), ticks.Where(t => t.Time < from || t.Time > to).ToArray(), false);
            }
        }

        /// <summary>
        /// The provider builds ask H1 bars from ticks a manager stored. A range starting half an
        /// hour into bar 2 still returns bar 2, so a bar is included when the range reaches into
        /// its period. M1 is not configured, so asking for it throws, and the provider refuses
        /// updates.
        /// </summary>
        [Fact]
        public void TickHistoryProviderServesBarsOfStoredTicks()
        {
            using (var store = new Store())
            {
                var ticks = Store.Ticks(600, 300);
                Store.Append(store.Open(), ticks).Dispose();
                var provider = new TickHistoryProvider(new[] { Store.H1 }, store.History, FxPriceType.Ask);

                var bars = Store.Bars(ticks, Store.H1, FxPriceType.Ask);
                Assert.Equal(bars, provider.GetHistoryBars(Store.Symbol, Store.H1));
                Assert.Equal(bars.Skip(2).Take(3), provider.GetHistoryBars(Store.Symbol, Store.H1, bars[2].Time.AddMinutes(30), bars[4].Time));
                Assert.Throws<ArgumentOutOfRangeException>(() => provider.GetHistoryBars(Store.Symbol, Store.M1));
                Assert.Throws<NotSupportedException>(() => provider.UpdateHistoryBars(Store.Symbol, Store.H1, bars, true));
            }
        }

        /// <summary>
        /// Listed in any order, M1 is the only root. M3 and M5 both hang on M1 because neither
        /// derives from the other. H1 sits under M5, the larger of the two it can derive from, so
        /// W1 reaches the root through D1, H1 and M5. ToArray forces the sequence, so the throw for
        /// a periodicity outside the tree is caught whether it comes eagerly or on enumeration.
        /// </summary>
        [Fact]
        public void DeductionTreeHangsEachPeriodicityOnTheNearestItDerivesFrom()
        {
            Periodicity m5 = new Periodicity(TimeInterval.Minute, 5), m3 = new Periodicity(TimeInterval.Minute, 3), d1 = (Periodicity)TimeInterval.Day, w1 = (Periodicity)TimeInterval.Week;
            var tree = new PeriodicityDeductionTree(new[] { w1, Store.H1, m3, d1, Store.M1, m5 });

            Assert.Equal(new[] { Store.M1 }, tree.Roots);
            Assert.Equal(new[] { m3, m5 }, tree.GetChildren(Store.M1).OrderBy(x => x));
            Assert.Equal(new[] { w1, d1, Store.H1, m5, Store.M1 }, tree.GetPathToRoot(w1));
            Assert.Throws<ArgumentOutOfRangeException>(() => tree.GetChildren((Periodicity)TimeInterval.Second).ToArray());
        }
    }
}
