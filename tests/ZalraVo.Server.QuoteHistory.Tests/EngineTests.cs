/*
 * Exercises the history manager end to end. Each test opens one or two managers on a Store,
 * appends generated ticks, and checks queries, files, symbol changes or synchronization against
 * values worked out from the same ticks. Expected tick items come from Values and expected bars
 * from Store.Bars. Tests with two stores use the first as the source that the second is compared
 * with or synchronized from, and each Store is disposed when its using block ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using ZalraVo.Common.Time;
using ZalraVo.Server.QuoteHistory.Engine;
using ZalraVo.Server.QuoteHistory.Serialization;

namespace ZalraVo.Server.QuoteHistory.Tests
{
    /// <summary>
    /// The jobs of HistoryManager on a SQLite store.
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// Converts ticks to the plain or level 2 TickValue form that query Items hold, so
        /// expectations compare item by item.
        /// </summary>
        private static TickValue[] Values(IEnumerable<FeedTick> ticks, bool level2)
        {
            return ticks.Select(t => t.GetValue(level2)).ToArray();
        }

        [Fact]
        public void AppendedTicksGiveTicksLevel2AndBidAskBarsPerPeriodicity()
        {
            using (var store = new Store())
            {
                var ticks = Store.Ticks(800);
                var manager = Store.Append(store.Open(), ticks);

                store.AssertServes(manager, ticks, false);
                store.AssertServes(manager, ticks, true);
            }
        }

        [Fact]
        public void FlushedHistorySurvivesReopenAndAppendingResumes()
        {
            using (var store = new Store())
            {
                // Two days, so the chunk resumed after reopening is later queued and flushed.
                var ticks = Store.Ticks(500, 300, Store.Start.Date.AddHours(22));
                // The first manager takes 100 ticks and is disposed. A second manager appends the
                // rest on top of what the first left, and a third, opened after the second is
                // disposed, must read all of it back.
                Store.Append(store.Open(), ticks.Take(100)).Dispose();

                var manager = Store.Append(store.Open(), ticks.Skip(100));
                manager.Dispose();
                manager = store.Open();
                store.AssertServes(manager, ticks, true);
                // The id offered for another tick at the last tick's time is that time with 1,
                // which depends on the reopened manager knowing the stored last tick.
                Assert.Equal(new FeedTickId(ticks.Last().Time, 1), manager.GetNextTickIdForAppending(Store.Symbol, ticks.Last().Time));
            }
        }

        [Fact]
        public void QueriesCountBackwardsFromTimeOrForwardsWithNegativeCount()
        {
            using (var store = new Store())
            {
                var ticks = Store.Ticks(30, 30);
                var manager = Store.Append(store.Open(), ticks);
                var at = Store.Start.AddMinutes(5);

                // A count of 4 going backwards takes the last four ticks at or before at. The
                // ticks are 30 s apart from Start, so 11 of them fall up to at (Start + 300 s);
                // skipping 7 leaves those at 210, 240, 270 and 300 s, so From is the first of them
                // and To is at itself.
                var back = manager.QueryTickHistory(at, 4, Store.Symbol, false);
                Assert.Equal(Values(ticks.Where(t => t.Time <= at).Skip(7), false), back.Items);
                Assert.Equal(Store.Start.AddSeconds(210), back.From);
                Assert.Equal(at, back.To);
                Assert.Equal(ticks.Last().Time, back.AvailableTo);
                // A negative count reads forwards and includes the tick exactly at that time.
                Assert.Equal(Values(ticks.Where(t => t.Time >= at).Take(4), true), manager.QueryTickHistory(at, -4, Store.Symbol, true).Items);

                var bars = Store.Bars(ticks, Store.M1, FxPriceType.Bid);
                Assert.Equal(bars.Skip(3).Take(3), manager.QueryBarHistory(at, 3, Store.Symbol, "M1", FxPriceType.Bid).Items);
                // Forwards, a time inside a bar starts at the next bar.
                Assert.Equal(bars.Skip(6).Take(3), manager.QueryBarHistory(at.AddSeconds(1), -3, Store.Symbol, "M1", FxPriceType.Bid).Items);
            }
        }

        [Fact]
        public void ListsPeriodicitiesLastTickAndSymbols()
        {
            using (var store = new Store())
            {
                var manager = store.Open(true, "A", "B");
                // A symbol that exists but has no ticks yet has no last tick.
                Assert.Null(manager.GetLastTick("A"));
                var ticks = Store.Ticks(3, 1, null, "A");
                Store.Append(manager, ticks);

                Assert.Equal(ticks.Last(), manager.GetLastTick("A"));
                Assert.Equal(new[] { "A", "B" }, manager.GetSymbols().OrderBy(x => x));
                // For a name that is not a symbol, the periodicities still match the Store's list.
                Assert.Equal(store.Periodicities, manager.GetSupportedBarPeriodicities("any"));
            }
        }

        [Fact]
        public void StopAppendMarksAFeedGapSoTheCurrentPeriodNeedsSync()
        {
            using (var store = new Store())
            using (var other = new Store())
            {
                var ticks = Store.Ticks(50, 60, Store.Start.Date);
                var source = Store.Append(store.Open(false), ticks);
                var manager = Store.Append(other.Open(false), ticks);
                // The local feed covered the current period from its start, so it needs no sync.
                Assert.True(manager.TicksAreSynchronized(source, Store.Symbol, false, Store.Start, Store.End, true));

                // StopAppend is the only change between the two checks, and it alone turns the
                // answer to false.
                manager.StopAppend();
                Assert.False(manager.TicksAreSynchronized(source, Store.Symbol, false, Store.Start, Store.End, true));
            }
        }

        [Fact]
        public void ManagersFedTheSameTicksOverSeveralUnflushedDaysAreSynchronized()
        {
            using (var store = new Store())
            using (var other = new Store())
            {
                // Fifty ticks 3600 s apart from midnight reach into a third day.
                var ticks = Store.Ticks(50, 3600, Store.Start.Date);
                var source = Store.Append(store.Open(false), ticks);
                var manager = Store.Append(other.Open(false), ticks);

                Assert.True(manager.TicksAreSynchronized(source, Store.Symbol, false, Store.Start, Store.End, true));
            }
        }

        [Fact]
        public void HandsOutChunkFilesAndMetaFiles()
        {
            using (var store = new Store())
            {
                var ticks = Store.Ticks(400, 60, Store.Start.Date.AddHours(20));
                var manager = Store.Append(store.Open(), ticks);
                // A symbol with no history gives a meta file with no bytes.
                Assert.Null(store.Open(true, "X").QueryTickHistoryMetaFile("X", true).FileBytes);

                // A time in the first day gives that day's file, in the current day the current one.
                var firstDay = manager.QueryTickHistoryFile(Store.Start, Store.Symbol, true);
                Assert.Equal(Store.Start.Date, firstDay.From);
                var serializer = new ZipSerializer<TickValue, TickValueList>(FeedTickLevel2Formatter.Instance, "ticks level2");
                Crc32Hash hash;
                // The day file unzips with the level 2 tick format to exactly that day's ticks,
                // and the hash the serializer computes while reading must equal the hash string
                // sent with the file.
                Assert.Equal(Values(ticks.Where(t => t.Time < Store.Start.Date.AddDays(1)), true), serializer.Deserialize(firstDay.Files.Single().FileBytes, out hash));
                Assert.Equal(hash.ToString(), firstDay.Files[0].FileHash);
                // Store.End falls in the current day, whose file starts on the second day and
                // whose AvailableTo is the last appended tick.
                var lastDay = manager.QueryTickHistoryFile(Store.End, Store.Symbol, false);
                Assert.Equal(Store.Start.Date.AddDays(1), lastDay.From);
                Assert.Equal(ticks.Last().Time, lastDay.AvailableTo);

                var bars = Store.Bars(ticks, Store.H1, FxPriceType.Bid);
                var barFile = manager.QueryBarHistoryFile(Store.End, Store.Symbol, "H1", FxPriceType.Bid);
                Assert.Equal(bars.Last(), barFile.LastBar);
                // The file holds the bars from From except the newest one, which is sent
                // separately as LastBar; the double Reverse drops that last bar from the
                // expectation.
                Assert.Equal(bars.Where(b => b.Time >= barFile.From).Reverse().Skip(1).Reverse(), new ZipSerializer<HistoryBar, List<HistoryBar>>(BarFormatter.Instance, "H1 bid").Deserialize(barFile.Files.Single().FileBytes));

                var meta = new MetaFileSerializer("ticks", TimeInterval.Day).Deserialize(manager.QueryTickHistoryMetaFile(Store.Symbol, false).FileBytes);
                // The meta file lists one chunk per day of data, in day order.
                Assert.Equal(new[] { Store.Start.Date, Store.Start.Date.AddDays(1) }, meta.Select(d => d.Id.Period.StartsAt));
                Assert.NotNull(manager.QueryBarHistoryMetaFile(Store.Symbol, "M1", FxPriceType.Ask).FileBytes);
            }
        }

        [Fact]
        public void AddsRemovesAndRenamesSymbols()
        {
            using (var store = new Store())
            {
                var manager = store.Open();
                // AddSymbol reports false for a symbol that is already present, and RenameSymbol
                // and RemoveSymbol report false once the old name is gone.
                Assert.True(manager.AddSymbol("B"));
                Assert.False(manager.AddSymbol("B"));
                var ticks = Store.Ticks(5, 1, null, "B");
                Store.Append(manager, ticks);

                Assert.True(manager.RenameSymbol("B", "C"));
                Assert.Equal(Values(ticks, false), manager.QueryTickHistory(Store.End, 10, "C", false).Items);
                Assert.False(manager.RenameSymbol("B", "D"));
                Assert.True(manager.RemoveSymbol("C"));
                Assert.False(manager.RemoveSymbol("C"));
                // Only the symbol the store was opened with is left.
                Assert.Equal(new[] { Store.Symbol }, manager.GetSymbols());
                // Removal keeps the data: the symbol comes back with it.
                Assert.True(manager.AddSymbol("C"));
                Assert.Equal(ticks.Last().Id, manager.GetLastTick("C").Id);
            }
        }

        [Fact]
        public void SynchronizesOneManagerFromAnother()
        {
            using (var store = new Store())
            using (var other = new Store())
            {
                var ticks = Store.Ticks(600, 240, Store.Start.Date);
                var source = Store.Append(store.Open(true, "A", Store.Symbol), ticks);
                Store.Append(source, Store.Ticks(600, 240, Store.Start.Date, "A"));
                // A manager whose feed ran a while on the second day gets the history up to its
                // last tick (a bar opened before its feed began keeps its feed's ticks); a symbol
                // with no feed gets all of it.
                var feed = ticks.Where(t => t.Time >= Store.Start.Date.AddDays(1)).Skip(2).Take(10).ToArray();
                var synced = ticks.Where(t => t.Time <= feed.Last().Time).ToArray();
                var manager = Store.Append(other.Open(true, "A", Store.Symbol), feed);

                var progress = new List<string>();
                // The range is given newest first. There are two steps, both reported with total
                // 2, and the length grows from one day to two.
                manager.SynchronizeTicks(source, "A", false, Store.End, Store.Start, true, (done, total, start, length) => progress.Add(total + " " + length.TotalDays));
                Assert.Equal(new[] { "2 1", "2 2" }, progress);
                // Brings the remaining symbol, Store.Symbol, over from the source as well.
                manager.Synchronize(source, true, true);

                foreach (var level2 in new[] { false, true })
                {
                    Assert.Equal(source.QueryTickHistory(Store.End, 1000, "A", level2).Items, manager.QueryTickHistory(Store.End, 1000, "A", level2).Items);
                    // A matches the source in full, while Store.Symbol holds only the ticks up to
                    // its own feed's last one.
                    Assert.Equal(Values(synced, level2), manager.QueryTickHistory(Store.End, 1000, Store.Symbol, level2).Items);
                    // Both symbols report history from ticks[0].Time, since the ticks for A were
                    // generated from the same start.
                    Assert.Equal(new[] { ticks[0].Time, ticks[0].Time }, new[] { "A", Store.Symbol }.Select(x => manager.QueryTickHistory(Store.End, 1, x, level2).AvailableFrom));
                }
                foreach (var type in new[] { FxPriceType.Bid, FxPriceType.Ask })
                {
                    Assert.Equal(source.QueryBarHistory(Store.End, 1000, "A", "H1", type).Items, manager.QueryBarHistory(Store.End, 1000, "A", "H1", type).Items);
                    // The bars for Store.Symbol must equal bars computed from the synced ticks
                    // alone.
                    Assert.Equal(Store.Bars(synced, Store.M1, type), manager.QueryBarHistory(Store.End, 1000, Store.Symbol, "M1", type).Items);
                }
            }
        }
    }
}
