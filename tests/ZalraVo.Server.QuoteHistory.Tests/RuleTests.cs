/*
 * Unit tests for the rules the history jobs depend on. They cover what a HistoryManager refuses,
 * and how a Periodicity rounds, folds, names, orders, compares and steps through the calendar.
 * They also cover which chunk periods are allowed, where a descending bar enumeration stops, the
 * exact lines the formatters write, the hash and round trip of a zipped chunk, and how the SQLite
 * store keys chunks and lists symbol files. Most are pure value checks; those touching storage use
 * a temporary Store fixture discarded on dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using ZalraVo.BusinessObjects;
using ZalraVo.BusinessObjects.Messaging;
using ZalraVo.Common;
using ZalraVo.Common.Business;
using ZalraVo.Common.Time;
using ZalraVo.Server.QuoteHistory.Engine;
using ZalraVo.Server.QuoteHistory.Interoperability;
using ZalraVo.Server.QuoteHistory.Serialization;
using ZalraVo.Server.QuoteHistory.Store;
using ZalraVo.Server.QuoteHistory.Store.SQLite;

namespace ZalraVo.Server.QuoteHistory.Tests
{
    /// <summary>
    /// The rules and error paths the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// An empty store gives HistoryNotFoundException, not a fault. Once ticks 1 and 2 are
        /// stored, several faults are checked: unknown symbols and periodicities raise server
        /// faults, the lower-case "m1" is refused like any other unknown name, and level-2 reads on
        /// a manager opened without level 2 report no history. Tick 0 is ten seconds earlier than
        /// the last stored tick, so it is refused both for an id and for appending.
        /// </summary>
        [Fact]
        public void ManagerRefusesUnknownSymbolOrPeriodicityLevel2WhenOffAndTimeGoingBack()
        {
            using (var store = new Store())
            {
                var manager = store.Open(false);
                Assert.Throws<HistoryNotFoundException>(() => manager.QueryTickHistory(Store.End, 1, Store.Symbol, false));
                var ticks = Store.Ticks(3);
                Store.Append(manager, ticks.Skip(1));

                Assert.Throws<ServerFaultException<SymbolNotFoundFault>>(() => manager.QueryTickHistory(Store.End, 1, "USDJPY", false));
                Assert.Throws<ServerFaultException<SymbolNotFoundFault>>(() => manager.Append(Store.Ticks(1, 1, null, "USDJPY")[0]));
                Assert.Throws<ServerFaultException<UnknownPeriodicityFault>>(() => manager.QueryBarHistory(Store.End, 1, Store.Symbol, "M5", FxPriceType.Bid));
                Assert.Throws<ServerFaultException<UnknownPeriodicityFault>>(() => manager.QueryBarHistoryFile(Store.End, Store.Symbol, "m1", FxPriceType.Bid));
                Assert.Throws<HistoryNotFoundException>(() => manager.QueryTickHistory(Store.End, 1, Store.Symbol, true));
                Assert.Throws<HistoryNotFoundException>(() => manager.QueryTickHistoryMetaFile(Store.Symbol, true));

                Assert.Throws<ArgumentOutOfRangeException>(() => manager.GetNextTickIdForAppending(Store.Symbol, ticks[0].Time));
                Assert.Throws<ArgumentException>(() => manager.Append(ticks[0]));
                // Asking for 5 returns only the two stored ticks, showing the refused append left
                // nothing behind.
                Assert.Equal(ticks.Skip(1).Select(t => t.GetValue(false)), manager.QueryTickHistory(Store.End, 5, Store.Symbol, false).Items);
            }
        }

        /// <summary>
        /// 13:27:45 on Wednesday 4 March 2015 rounds down to 13:25 for M5, 12:00 for H4, Monday 2
        /// March for W1, 1 January for MN3 and 1 September 2014 for MN7. None keeps the time
        /// itself, so only for None is the unrounded time a valid period start.
        /// </summary>
        [Theory]
        [InlineData(TimeInterval.Minutes5, 1, "2015-03-04 13:25:00")]
        [InlineData(TimeInterval.Hour4, 1, "2015-03-04 12:00:00")]
        [InlineData(TimeInterval.Day, 1, "2015-03-04 00:00:00")]
        [InlineData(TimeInterval.Week, 1, "2015-03-02 00:00:00")]
        [InlineData(TimeInterval.Month, 1, "2015-03-01 00:00:00")]
        [InlineData(TimeInterval.Months3, 1, "2015-01-01 00:00:00")]
        [InlineData(TimeInterval.Month, 7, "2014-09-01 00:00:00")]
        [InlineData(TimeInterval.None, 1, "2015-03-04 13:27:45")]
        public void PeriodStartsAtTheBoundaryBeforeTheTime(TimeInterval interval, int count, string start)
        {
            var periodicity = new Periodicity(interval, count);
            var time = new DateTime(2015, 3, 4, 13, 27, 45);
            Assert.Equal(DateTime.Parse(start), periodicity.GetPeriodStartTime(time));
            Assert.True(periodicity.ValidatePeriodStartTime(DateTime.Parse(start)));
            Assert.Equal(interval == TimeInterval.None, periodicity.ValidatePeriodStartTime(time));
        }

        /// <summary>
        /// A count that fills a larger unit is folded into it. For example, 60 minutes becomes H1
        /// and four quarters become MN12 with interval Year, while 90 seconds and 7 minutes stay as
        /// S90 and M7. Tick with count 1 reads as None.
        /// </summary>
        [Theory]
        [InlineData(TimeInterval.Minute, 60, "H1", TimeInterval.Hour)]
        [InlineData(TimeInterval.Minutes15, 2, "M30", TimeInterval.Minutes30)]
        [InlineData(TimeInterval.Hours8, 3, "D1", TimeInterval.Day)]
        [InlineData(TimeInterval.Day, 7, "W1", TimeInterval.Week)]
        [InlineData(TimeInterval.Second, 90, "S90", TimeInterval.Second)]
        [InlineData(TimeInterval.Minute, 7, "M7", TimeInterval.Minute)]
        [InlineData(TimeInterval.Months3, 4, "MN12", TimeInterval.Year)]
        [InlineData(TimeInterval.Tick, 1, "None", TimeInterval.None)]
        public void PeriodicityIsKeptInItsLargestUnitAndNamedByAcronym(TimeInterval interval, int count, string name, TimeInterval one)
        {
            var periodicity = new Periodicity(interval, count);
            Assert.Equal(name, periodicity.ToString());
            Assert.Equal(one, periodicity.Interval);
            // A folded periodicity equals one built directly in the larger unit with count 1. S90
            // and M7 are the two that keep their count.
            Assert.Equal(new Periodicity(periodicity.Interval, name == "S90" || name == "M7" ? count : 1), periodicity);
        }

        /// <summary>
        /// Every child start must also be a parent start. So M5 derives from M1 but not M3, MN1
        /// from D1 but not from W1 or H5, and every listed periodicity from None, while None
        /// derives from none of them.
        /// </summary>
        [Theory]
        [InlineData("M5", "M1", true)]
        [InlineData("M5", "M3", false)]
        [InlineData("H4", "M30", true)]
        [InlineData("W1", "D1", true)]
        [InlineData("MN1", "D1", true)]
        [InlineData("MN1", "H5", false)]
        [InlineData("MN1", "W1", false)]
        [InlineData("MN3", "MN1", true)]
        [InlineData("D1", "MN1", false)]
        [InlineData("M1", "None", true)]
        [InlineData("None", "M1", false)]
        public void DerivationNeedsEveryPeriodStartToBeAParentStart(string child, string parent, bool derived)
        {
            Assert.Equal(derived, Parse(child).CanBeDerivedFrom(Parse(parent)));
        }

        /// <summary>
        /// Strips the trailing digits to get the unit, so "MN3" gives "MN" and 3. A unit outside
        /// the table throws KeyNotFoundException, and a name with no digits fails in int.Parse.
        /// </summary>
        private static Periodicity Parse(string name)
        {
            if (name == "None")
                return Periodicity.None;
            var units = new Dictionary<string, TimeInterval> { { "M", TimeInterval.Minute }, { "H", TimeInterval.Hour }, { "D", TimeInterval.Day }, { "W", TimeInterval.Week }, { "MN", TimeInterval.Month } };
            var unit = name.TrimEnd("0123456789".ToCharArray());
            return new Periodicity(units[unit], int.Parse(name.Substring(unit.Length)));
        }

        /// <summary>
        /// M60 folds into H1, so it sorts and prints as H1, and D1 compares equal to H24. Month
        /// steps clamp to the month's last day: 31 January plus MN1 is 28 February, and minus MN3
        /// is 31 October. W1 cast to TimeSpan is seven days.
        /// </summary>
        [Fact]
        public void PeriodicitiesOrderByLengthAndStepByTheCalendar()
        {
            var sorted = new[] { "MN1", "W1", "None", "D1", "H4", "M60", "MN3" }.Select(Parse).OrderBy(x => x).Select(x => x.ToString());
            Assert.Equal(new[] { "None", "H1", "H4", "D1", "W1", "MN1", "MN3" }, sorted);
            Assert.True(Parse("D1").CompareTo(Parse("H24")) == 0);

            var jan31 = new DateTime(2015, 1, 31, 10, 0, 0);
            Assert.Equal(new DateTime(2015, 2, 28, 10, 0, 0), jan31 + Parse("MN1"));
            Assert.Equal(new DateTime(2014, 10, 31, 10, 0, 0), jan31 - Parse("MN3"));
            Assert.Equal(jan31.AddHours(4), jan31 + Parse("H4"));
            Assert.Equal(jan31, jan31 + Periodicity.None);
            Assert.Equal(TimeSpan.FromDays(7), (TimeSpan)Parse("W1"));
        }

        /// <summary>
        /// H8 chunks start at 0, 8 and 16 o'clock, so 13:27:45 falls in the 08:00 chunk and the
        /// next starts at 16:00. EndsAt belongs to the next chunk. Week is refused as a chunk
        /// level. Unlike Create, the constructor does not round: Store.Start at 10:00 is not a day
        /// start, so it throws.
        /// </summary>
        [Fact]
        public void ChunkPeriodsAcceptOnlyStorageLevelsAndRoundDown()
        {
            var period = ChunkPeriod.Create(new DateTime(2015, 3, 4, 13, 27, 45), TimeInterval.Hours8);
            Assert.Equal(new DateTime(2015, 3, 4, 8, 0, 0), period.StartsAt);
            Assert.Equal(new DateTime(2015, 3, 4, 16, 0, 0), period.NextPeriod.StartsAt);
            Assert.False(period.Contains(period.EndsAt));
            Assert.Throws<ArgumentOutOfRangeException>(() => ChunkPeriod.Create(Store.Start, TimeInterval.Week));
            Assert.Throws<ArgumentException>(() => new ChunkPeriod(Store.Start, TimeInterval.Day));
        }

        /// <summary>
        /// 90 ticks a minute apart give 90 M1 bars from 10:00 to 11:29 in one day chunk.
        /// Enumerating back from minute 80 while the predicate holds must yield minutes 80 down to
        /// 20, newest first, and stop there.
        /// </summary>
        [Fact]
        public void DescendingEnumerationStopsInsideTheChunkItStartsIn()
        {
            using (var store = new Store())
            {
                var bars = Store.Bars(Store.Ticks(90, 60), Store.M1, FxPriceType.Bid);
                new BulkHistoryWriter(store.History, store.Periodicities, Store.Monitoring).ImportBars(Store.Symbol, Store.M1, FxPriceType.Bid, bars, true);
                DateTime from = Store.Start.AddMinutes(80), cutOff = Store.Start.AddMinutes(20);

                using (var minutes = new BarChainStoreFactory(store.History, FxPriceType.Bid).GetBarChainStore(Store.Symbol, Store.M1, TimeInterval.Day))
                    Assert.Equal(bars.Where(b => b.Time >= cutOff && b.Time <= from).Reverse(), minutes.Enumerate(Store.M1, false, from, time => time >= cutOff));
            }
        }

        /// <summary>
        /// Each case is a formatter, a value and the exact line expected. In the level-2 line the
        /// bid count comes first, then bid price and volume pairs from lowest to highest, then the
        /// ask. The top-of-book line keeps only the best bid and ask. The "-3" suffix carries the
        /// tick id's second part.
        /// </summary>
        public static IEnumerable<object[]> Lines()
        {
            var time = new DateTime(2015, 3, 2, 10, 0, 0, 125);
            var tick = new TickValue(new FeedTickId(time, 3), new[]
            {
                new FeedLevel2Record { Type = FxPriceType.Bid, Price = 1.10120m, Volume = 0.1 },
                new FeedLevel2Record { Type = FxPriceType.Bid, Price = 1.1011m, Volume = 1e21 },
                new FeedLevel2Record { Type = FxPriceType.Bid, Price = 1.1m, Volume = 3 },
                new FeedLevel2Record { Type = FxPriceType.Ask, Price = 1.1014m, Volume = 123456789.25 }
            });
            yield return new object[] { FeedTickFormatter.Instance, tick.GetTopOfTheBook(), "2015.03.02 10:00:00.125-3\t1.10120\t0.1\t1.1014\t123456789.25" };
            yield return new object[] { FeedTickLevel2Formatter.Instance, tick, "2015.03.02 10:00:00.125-3\t3\t1.1\t3\t1.1011\t1E+21\t1.10120\t0.1\t1.1014\t123456789.25" };
            yield return new object[] { BarFormatter.Instance, new HistoryBar { Time = time.Date, Open = 1.1m, Hi = 1.10200m, Low = 1.09m, Close = 1.1001m, Volume = uint.MaxValue }, "2015.03.02 00:00:00.000\t1.1\t1.10200\t1.09\t1.1001\t4294967295" };
            yield return new object[] { new ChunkDescriptorFormatter(TimeInterval.Hour), new FileChunkDescriptor(new ChunkId(time.Date.AddHours(10), TimeInterval.Hour, 3), new Crc32Hash(0xCBF43926)), "2015/03/02/10:3\tCBF43926" };
        }

        /// <summary>
        /// Serializing, parsing and serializing again must reproduce both the value and the line.
        /// So decimal scale (1.10120 keeps its zero), a volume such as 1E+21 and uint.MaxValue all
        /// survive the text form.
        /// </summary>
        [Theory]
        [MemberData(nameof(Lines))]
        public void FormattersWriteOneInvariantLineThatReadsBackExactly<T>(IFormatter<T> formatter, T item, string line)
        {
            Assert.Equal(line, formatter.Serialize(item));
            var read = formatter.Deserialize(line);
            Assert.Equal(item, read);
            Assert.Equal(line, formatter.Serialize(read));
        }

        /// <summary>
        /// The reported hash covers the UTF-8 text of the lines, each ended by CRLF, not the
        /// compressed bytes. The reader reports the same hash, and serializing the same ticks twice
        /// must give equal bytes.
        /// </summary>
        [Fact]
        public void ZipSerializerHashesTheUncompressedTextAndRoundTrips()
        {
            Assert.Equal("CBF43926", Crc32Hash.Compute(Encoding.ASCII.GetBytes("123456789")).ToString());
            var ticks = Store.Ticks(50).Select(t => t.GetValue(true)).ToList();
            var serializer = new ZipSerializer<TickValue, TickValueList>(FeedTickLevel2Formatter.Instance, "ticks level2");
            Crc32Hash written, read;
            var file = serializer.Serialize(ticks, out written);

            var text = string.Concat(ticks.Select(t => FeedTickLevel2Formatter.Instance.Serialize(t) + "\r\n"));
            Assert.Equal(Crc32Hash.Compute(Encoding.UTF8.GetBytes(text)), written);
            Assert.Equal(ticks, serializer.Deserialize(file, out read));
            Assert.Equal(written, read);
            Assert.Equal(file, serializer.Serialize(ticks));
        }

        /// <summary>
        /// Three chunks are written: parts 0 and 255 of one day, and part 1 of the next day with an
        /// empty body and the largest uint hash. The metadata must return each id with its unsigned
        /// hash intact. A symbol containing a slash is listed back unchanged. The day's start ticks
        /// map back to part 0.
        /// </summary>
        [Fact]
        public void SQLiteChunkStoreKeysChunksByStartTicksPlusPartAndKeepsUnsignedHashes()
        {
            using (var store = new Store())
            {
                var id = new ChunkId(Store.Start.Date, TimeInterval.Day, 0);
                var chunks = new[] { new FileChunk(id, new byte[] { 1 }, new Crc32Hash(0xCBF43926)), new FileChunk(new ChunkId(id.Period, 255), new byte[] { 2, 3 }, new Crc32Hash(7)), new FileChunk(new ChunkId(id.Period.NextPeriod, 1), new byte[0], new Crc32Hash(uint.MaxValue)) };
                using (var symbol = store.History.CreateSymbolHistoryStore("A/B"))
                using (var ticks = symbol.CreateTickStore(false, TimeInterval.Day))
                using (var transaction = symbol.CreateTransaction())
                {
                    foreach (var chunk in chunks)
                        ticks.Write(chunk, transaction);
                    transaction.Commit();
                }

                Assert.Equal(new[] { "A/B" }, store.History.ListSymbols());
                using (var symbol = store.History.CreateSymbolHistoryStore("A/B"))
                using (var ticks = symbol.CreateTickStore(false, TimeInterval.Day))
                {
                    Assert.Equal(chunks.Select(c => c.GetDescriptor()), ticks.GetMetadata().Select(kv => new FileChunkDescriptor(kv.Key, kv.Value)));
                    Assert.Equal(new byte[] { 2, 3 }, ticks.Read(chunks[1].Id).Content);
                    Assert.Equal(id, ((SQLiteChunkStore)ticks).PathToId(Store.Start.Date.Ticks));
                }
            }
        }

        /// <summary>
        /// Only the created symbol's database is listed; a journal file named after the symbol and
        /// an unrelated text file are ignored.
        /// </summary>
        [Fact]
        public void SQLiteStoreListsOnlyDatabaseFilesAsSymbols()
        {
            using (var store = new Store())
            {
                store.History.CreateSymbolHistoryStore(Store.Symbol).Dispose();
                File.WriteAllText(Path.Combine(store.Folder, Store.Symbol + ".db-journal"), "");
                File.WriteAllText(Path.Combine(store.Folder, "readme.txt"), "");

                Assert.Equal(new[] { Store.Symbol }, store.History.ListSymbols());
            }
        }
    }
}
