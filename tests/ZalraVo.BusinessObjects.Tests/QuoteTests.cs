/*
 * Unit tests for the packed price, order book ticks, tick ids, tick lists and history bars. The
 * Make helper builds one fixed UTC time and a five-level book whose records arrive unsorted. Tests
 * can then check sorting, best-price choice, depth cuts and change detection against known
 * numbers. Serialization is checked with a DataContractSerializer round trip through memory.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Xunit;
using ZalraVo.Common.Business;
using static ZalraVo.Common.Business.FxPriceType;

namespace ZalraVo.BusinessObjects.Tests
{
    static class Make
    {
        public static readonly DateTime Time = new DateTime(2014, 1, 2, 3, 4, 5, 678, DateTimeKind.Utc);

        public static FeedLevel2Record Rec(FxPriceType type, decimal price, double volume = 1)
        {
            return new FeedLevel2Record { Type = type, Price = price, Volume = volume };
        }

        // Bids 1.1, 1.15 and asks 1.2, 1.25, 1.3, given out of order.
        public static FeedTick Tick(decimal bestBid = 1.15m, decimal secondAsk = 1.25m)
        {
            // The third argument becomes the tick id's index, 2. The defaults make 1.15 with
            // volume 3 the best bid and 1.2 with volume 5 the best ask.
            return new FeedTick("EURUSD", Time, 2, new[] { Rec(Ask, 1.3m), Rec(Bid, 1.1m), Rec(Ask, 1.2m, 5), Rec(Bid, bestBid, 3), Rec(Ask, secondAsk) });
        }

        public static T RoundTrip<T>(T value, params Type[] knownTypes)
        {
            var serializer = new DataContractSerializer(typeof(T), knownTypes);
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                // Rewinding is needed because WriteObject leaves the position at the end, where
                // ReadObject would find nothing to read.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }

    public class PriceTests
    {
        /// <summary>
        /// Parsing with the invariant culture keeps the dot in "1.25" from being misread where the
        /// decimal separator is a comma.
        /// </summary>
        static decimal Dec(string text)
        {
            return decimal.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Each case must come back exactly, both as a decimal and as the same text. 536870911 is
        /// the largest whole value here, since 536870912 overflows below.
        /// </summary>
        [Theory]
        [InlineData("1.25")]
        [InlineData("0.0000001")]
        [InlineData("536870911")]
        public void PackedPriceGivesBackItsValue(string text)
        {
            var price = new Price(Dec(text));
            Assert.Equal(Dec(text), (decimal)price);
            Assert.Equal(text, price.ToString());
        }

        /// <summary>
        /// With loss allowed the value is rounded to what fits: 1.123456789 keeps seven decimals as
        /// 1.1234568, and 536870911.000000001 loses its fraction entirely.
        /// </summary>
        [Theory]
        [InlineData("1.123456789", "1.1234568")]
        [InlineData("123.45678901", "123.456789")] // 7 digits overflow the mantissa: one more goes
        [InlineData("536870911.000000001", "536870911")]
        public void PrecisionLossRoundsToWhatFits(string text, string expected)
        {
            Assert.Equal(expected, new Price(Dec(text), true).ToString());
        }

        /// <summary>
        /// Without loss allowed, eight decimals overflow even where rounding would have made them
        /// fit. A negative price is out of range rather than an overflow.
        /// </summary>
        [Theory]
        [InlineData("-1", false, typeof(ArgumentOutOfRangeException))]
        [InlineData("536870912", false, typeof(OverflowException))]
        [InlineData("1.12345678", false, typeof(OverflowException))]
        [InlineData("536870911.49999999", true, typeof(OverflowException))] // rounds up past the mantissa
        [InlineData("536870911.99999999", true, typeof(OverflowException))] // above the bound checked before rounding
        public void ValuesOutsideTheLimitsAreRejected(string text, bool allowLoss, Type error)
        {
            Assert.Throws(error, () => new Price(Dec(text), allowLoss));
        }

        /// <summary>
        /// Decimal keeps trailing zeros as scale, so 1.5m and 1.50m differ under Price equality
        /// though plain decimal equality treats them alike. CompareTo ignores scale and orders by
        /// value.
        /// </summary>
        [Fact]
        public void EqualityComparesScaleWhileOrderComparesValue()
        {
            Assert.NotEqual(new Price(1.5m), new Price(1.50m));
            Assert.Equal(0, new Price(1.5m).CompareTo(new Price(1.50m)));
            Assert.True(new Price(0.9999999m).CompareTo(new Price(1m)) < 0);
        }
    }

    public class FeedTickTests
    {
        /// <summary>
        /// Level2 comes back sorted by price ascending across both sides. The highest bid and
        /// lowest ask become the best records with their volumes, and LastProcessedTime starts
        /// equal to the tick time.
        /// </summary>
        [Fact]
        public void TickSortsItsBookAndKeepsBestPrices()
        {
            var tick = Make.Tick();

            Assert.Equal(new FeedTickId(Make.Time, 2), tick.Id);
            Assert.Equal(tick.Time, tick.LastProcessedTime);
            Assert.Equal(Make.Rec(Bid, 1.15m, 3), tick.BestBid);
            Assert.Equal(Make.Rec(Ask, 1.2m, 5), tick.GetRecord(Ask));
            Assert.Equal(new[] { 1.1m, 1.15m, 1.2m, 1.25m, 1.3m }, tick.Level2.Select(r => r.Price));

            // GetValue(true) keeps the whole book and GetValue(false) only the best bid and ask.
            // Default equality compares the whole book, while the comparer from GetComparer(false)
            // looks at the top alone, so top and full match there.
            var full = tick.GetValue(true);
            var top = tick.GetValue(false);
            Assert.Equal(tick.Level2, full.Level2);
            Assert.Equal(new[] { tick.BestBid, tick.BestAsk }, top.Level2);
            Assert.Equal(top, full.GetTopOfTheBook());
            Assert.NotEqual(top, full);
            Assert.True(TickValue.GetComparer(false).Equals(top, full));
            Assert.Equal(tick.BestAsk, full.GetBestLevel2Value(Ask));
        }

        [Fact]
        public void TickSurvivesDataContractRoundTrip()
        {
            var tick = Make.Tick();
            // LastProcessedTime is set to now, yet the copy reports its Time. So the field is not
            // carried through serialization, and tick equality does not depend on it.
            tick.LastProcessedTime = DateTime.UtcNow;

            var copy = Make.RoundTrip(tick);

            Assert.Equal(tick, copy);
            Assert.Equal(tick.BestBid, copy.BestBid);
            Assert.Equal(tick.BestAsk, copy.BestAsk);
            Assert.Equal(copy.Time, copy.LastProcessedTime);
        }

        [Fact]
        public void TickValueSurvivesDataContractRoundTrip()
        {
            var value = Make.Tick().GetValue(true);

            var copy = Make.RoundTrip(value);

            Assert.Equal(value, copy);
        }

        /// <summary>
        /// FeedTick and TickValue both reject a book with only one side, and the message names the
        /// missing side.
        /// </summary>
        [Theory]
        [InlineData(Bid, "ask")]
        [InlineData(Ask, "bid")]
        public void BookWithoutOneSideIsRejected(FxPriceType only, string missing)
        {
            var records = new[] { Make.Rec(only, 1m) };
            var message = "A single " + missing + " was not found in level2.";
            Assert.Equal(message, Assert.Throws<InvalidOperationException>(() => new FeedTick("X", Make.Time, records)).Message);
            Assert.Equal(message, Assert.Throws<InvalidOperationException>(() => new TickValue(Make.Time, records)).Message);
        }

        [Fact]
        public void BookOverflowUnknownSideAndNegativeDepthAreRejected()
        {
            // 256 bids plus one ask make 257 levels, which overflow the book.
            var bids = Enumerable.Range(1, 256).Select(i => Make.Rec(Bid, i));
            Assert.Throws<OverflowException>(() => new TickValue(Make.Time, bids.Concat(new[] { Make.Rec(Ask, 300) })));
            Assert.Throws<ArgumentOutOfRangeException>(() => Make.Tick().GetRecord(None));
            Assert.Throws<ArgumentOutOfRangeException>(() => new FeedTickFormated(Make.Tick()).GetTick(-1));
        }

        [Fact]
        public void TickIdTextRoundTripsInAnyCulture()
        {
            // The 1234 extra ticks are below a millisecond; id.Time equals Make.Time further down,
            // so they are dropped.
            var id = new FeedTickId(Make.Time.AddTicks(1234), 7);
            var saved = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("fi-FI"); // time separator "."
            try
            {
                // Under a culture with a dot as time separator the text still shows colons, so
                // formatting ignores the current culture and Parse reads it back.
                Assert.Equal("2014.01.02 03:04:05.678-7", id.ToString());
                Assert.Equal(id, FeedTickId.Parse(id.ToString()));
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
            Assert.Equal(Make.Time, id.Time);
            // Ids order by time, then by index: index 0 sorts before 7 at the same time, and both
            // sort before an id one millisecond later.
            Assert.True(new FeedTickId(Make.Time, 0) < id && id < new FeedTickId(Make.Time.AddMilliseconds(1)));
        }

        [Theory]
        [InlineData("2014.01.02 03:04:05.678-")]
        [InlineData("2014.01.02 03:04:05.678-256")]
        [InlineData("03:04:05.678")]
        public void MalformedTickIdIsRejected(string text)
        {
            Assert.Throws<FormatException>(() => FeedTickId.Parse(text));
        }

        static TickValue Value(int ms, int bids, int asks)
        {
            // Bids sit at ms plus hundredths and asks one unit higher, so every book is valid and
            // different counts give different books. For example, Value(2, 3, 2) has bids 2.01 to
            // 2.03 and asks 3.01 and 3.02.
            var records = Enumerable.Range(1, bids).Select(i => Make.Rec(Bid, ms + i / 100m))
                .Concat(Enumerable.Range(1, asks).Select(i => Make.Rec(Ask, ms + 1 + i / 100m)));
            return new TickValue(Make.Time.AddMilliseconds(ms), records);
        }

        [Fact]
        public void TickValueListKeepsEachBookThroughEdits()
        {
            // Trace: [v0, v2]; Insert gives [v0, v1, v2], and the two sets replace both ends.
            // AddRange appends v3 and v4, Remove finds v3 through a freshly built equal value, and
            // RemoveAt(1) drops v1.
            var list = new TickValueList { Value(0, 1, 1), Value(2, 3, 2) };
            list.Insert(1, Value(1, 2, 3));
            list[0] = Value(0, 3, 3);
            list[2] = Value(2, 1, 1);
            list.AddRange(new TickValueList { Value(3, 2, 2), Value(4, 1, 2) });
            Assert.True(list.Remove(Value(3, 2, 2)));
            list.RemoveAt(1);

            var expected = new[] { Value(0, 3, 3), Value(2, 1, 1), Value(4, 1, 2) };
            Assert.Equal(expected, list.ToArray());
            Assert.Equal(expected, list.Select(v => v));
            Assert.Equal(2, list.IndexOf(Value(4, 1, 2)));
        }

        [Fact]
        public void BarTracksHighLowCloseAndVolume()
        {
            // Hi and Low track the extremes and Close is the last price. Volume counts every price
            // including the open, giving 4.
            var bar = new HistoryBar(Make.Time, 1.2m).AddPrice(1.3m).AddPrice(1.1m).AddPrice(1.25m);

            Assert.Equal(new[] { 1.2m, 1.3m, 1.1m, 1.25m }, new[] { bar.Open, bar.Hi, bar.Low, bar.Close });
            Assert.Equal(4u, bar.Volume);
        }

        /// <summary>
        /// 10:15:42 falls in the four-hour block starting 08:00, and the 604800-second period rolls
        /// back to the Monday before the Thursday given.
        /// </summary>
        [Theory]
        [InlineData(60, "2014-01-02 10:15:00")]
        [InlineData(14400, "2014-01-02 08:00:00")]
        [InlineData(604800, "2013-12-30 00:00:00")] // weeks start on Monday
        public void BarTimeIsThePeriodStart(int periodSeconds, string expected)
        {
            var time = new DateTime(2014, 1, 2, 10, 15, 42);
            Assert.Equal(DateTime.Parse(expected, CultureInfo.InvariantCulture), HistoryBar.GetBarTime(time, periodSeconds));
        }

        [Fact]
        public void SpansCountBoundariesCrossed()
        {
            // Spans count period boundaries crossed, not time elapsed. One second across midnight
            // is one minute bar and one day, while 59 seconds inside one minute is zero bars.
            var time = new DateTime(2014, 1, 2, 23, 59, 59);
            Assert.Equal(1, HistoryBar.GetSpanInBars(time, time.AddSeconds(1), 60));
            Assert.Equal(0, HistoryBar.GetSpanInBars(time.AddSeconds(1), time.AddSeconds(60), 60));
            Assert.Equal(1, HistoryBar.GetSpanInDays(time, time.AddSeconds(2)));
        }

        /// <summary>
        /// Depth counts levels per side, and 0 means the whole book. Depth 1 gives one bid and one
        /// ask, depth 2 gives four, and depth 9 is capped at the five levels present.
        /// </summary>
        [Theory]
        [InlineData(0, 5)]
        [InlineData(1, 2)]
        [InlineData(2, 4)]
        [InlineData(9, 5)]
        public void FormattedTickCutsTheBookToDepth(int depth, int levels)
        {
            var tick = new FeedTickFormated(Make.Tick()).GetTick(depth);

            Assert.Equal(levels, tick.Level2.Count());
            Assert.Equal(Make.Tick().BestBid, tick.BestBid);
            Assert.Equal(Make.Tick().BestAsk, tick.BestAsk);
        }

        /// <summary>
        /// The result is the first changed level counted from the best price on either side. A new
        /// best bid gives 1 and a new second ask gives 2. An unchanged book gives 4, one past its
        /// deepest side of three asks.
        /// </summary>
        [Theory]
        [InlineData(1.15, 1.25, 4)]
        [InlineData(1.15, 1.26, 2)]
        [InlineData(1.14, 1.25, 1)]
        public void AffectedDepthStartsAtTheFirstChangedLevel(decimal bestBid, decimal secondAsk, int depth)
        {
            var cached = new FeedTickFormated(Make.Tick());
            Assert.Equal(depth, cached.CalculateAffectedDepth(new FeedTickFormated(Make.Tick(bestBid, secondAsk))));
        }
    }
}
