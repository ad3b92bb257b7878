// Stand-in for SelveRel.Extended's bar history: bars built from the quotes the trading server has
// published.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelveRel.Extended
{
    public enum PriceType
    {
        Bid,
        Ask
    }

    public class BarPeriod
    {
        public static readonly BarPeriod S1 = new BarPeriod(TimeSpan.FromSeconds(1));

        private BarPeriod(TimeSpan length)
        {
            Length = length;
        }

        internal TimeSpan Length { get; private set; }
    }

    public class Bar
    {
        internal Bar(double close)
        {
            Close = close;
        }

        /// <summary>
        /// The last price within the bar's period.
        /// </summary>
        public double Close { get; private set; }
    }

    /// <summary>
    /// A negative count gives that many bars back from the bar holding the time, newest first.
    /// Periods without quotes have no bar.
    /// </summary>
    public class Bars : IEnumerable<Bar>
    {
        private readonly DataFeed _feed;
        private readonly string _symbol;
        private readonly PriceType _priceType;
        private readonly BarPeriod _period;
        private readonly DateTime _time;
        private readonly int _count;

        public Bars(DataFeed feed, string symbol, PriceType priceType, BarPeriod period, DateTime time, int count)
        {
            _feed = feed;
            _symbol = symbol;
            _priceType = priceType;
            _period = period;
            _time = TradingServer.ToUtc(time);
            _count = count;
        }

        public IEnumerator<Bar> GetEnumerator()
        {
            long periodTicks = _period.Length.Ticks;
            long start = _time.Ticks / periodTicks;
            return _feed.History(_symbol).GroupBy(quote => quote.CreatingTime.Ticks / periodTicks)
                .Where(bar => bar.Key <= start).OrderByDescending(bar => bar.Key).Take(-_count)
                .Select(bar => new Bar(_priceType == PriceType.Bid ? bar.Last().Bid : bar.Last().Ask))
                .GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
