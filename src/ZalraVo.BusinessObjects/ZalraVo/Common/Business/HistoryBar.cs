/*
 * An open, high, low and close bar with a count, plus static helpers that map times onto
 * fixed-length periods measured from DateTime.MinValue. Prices are held as Price and exposed as
 * decimal, so every property get or set converts between the two. The constructor opens a bar from
 * one price, and AddPrice folds in later prices. The static helpers compute bar start times,
 * period or day indices, and the differences between those indices.
 */
using System;
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects;

namespace ZalraVo.Common.Business
{
    [DataContract]
    public struct HistoryBar : ITimeStamped, IEquatable<HistoryBar>
    {
        private DateTime time;
        private Price hi;
        private Price low;
        private Price open;
        private Price close;
        private uint volume;

        /// <summary>
        /// A new bar has all four prices equal to initialPrice and a volume of 1, so Volume counts
        /// the prices seen.
        /// </summary>
        public HistoryBar(DateTime time, decimal initialPrice)
            : this()
        {
            this.time = time;
            hi = low = open = close = (Price)initialPrice;
            volume = 1;
        }

        [DataMember]
        public DateTime Time
        {
            get { return time; }
            set { time = value; }
        }

        [DataMember]
        public decimal Hi
        {
            get { return (decimal)hi; }
            set { hi = (Price)value; }
        }

        [DataMember]
        public decimal Low
        {
            get { return (decimal)low; }
            set { low = (Price)value; }
        }

        [DataMember]
        public decimal Open
        {
            get { return (decimal)open; }
            set { open = (Price)value; }
        }

        [DataMember]
        public decimal Close
        {
            get { return (decimal)close; }
            set { close = (Price)value; }
        }

        [DataMember]
        public uint Volume
        {
            get { return volume; }
            set { volume = value; }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (obj.GetType() != typeof(HistoryBar)) return false;
            return Equals((HistoryBar)obj);
        }

        /// <summary>
        /// Changes this bar in place and returns a copy of it. When called on a copy, such as a
        /// value read from a collection, the stored bar stays unchanged. Example: a bar opened at
        /// 1.10 and then given 1.12 and 1.09 ends with high 1.12, low 1.09, close 1.09 and volume
        /// 3.
        /// </summary>
        public HistoryBar AddPrice(decimal price)
        {
            Volume++;
            close = (Price)price;
            if (price > (decimal)hi)
                hi = close;
            if (price < (decimal)low)
                low = close;
            return this;
        }

        /// <summary>
        /// Rounds down to a multiple of period seconds counted from DateTime.MinValue, whose tick
        /// count is zero. For example, with period 60 the time 10:05:42 becomes 10:05:00. The
        /// result has DateTimeKind.Unspecified.
        /// </summary>
        public static DateTime GetBarTime(DateTime time, int period)
        {
            var span = time - DateTime.MinValue;
            var rnd = (long)Math.Floor(span.TotalSeconds / period);
            return new DateTime(rnd * period * TimeSpan.TicksPerSecond);
        }

        public static DateTime GetBarDay(DateTime time)
        {
            return time.Date;
        }

        public static long GetTotalPeriods(DateTime time, int period)
        {
            var span = time - DateTime.MinValue;
            var rnd = (long)Math.Floor(span.TotalSeconds / period);
            return rnd;
        }

        public static long GetTotalDays(DateTime time)
        {
            var span = time - DateTime.MinValue;
            var rnd = (long)Math.Floor(span.TotalDays);
            return rnd;
        }

        /// <summary>
        /// Counts the period boundaries crossed, not the time elapsed. With period 60, 10:00:59 to
        /// 10:01:00 gives 1, and the result is negative when to is earlier than from.
        /// </summary>
        public static long GetSpanInBars(DateTime from, DateTime to, int period)
        {
            var fromPid = GetTotalPeriods(from, period);
            var toPid = GetTotalPeriods(to, period);
            return toPid - fromPid;
        }

        /// <summary>
        /// Follows the same rule by whole days, so 23:59 to 00:01 the next day gives 1.
        /// </summary>
        public static long GetSpanInDays(DateTime from, DateTime to)
        {
            var fromPid = GetTotalDays(from);
            var toPid = GetTotalDays(to);
            return toPid - fromPid;
        }

        public bool Equals(HistoryBar other)
        {
            return other.time.Equals(time) && other.hi.Equals(hi) && other.low.Equals(low) && other.open.Equals(open) && other.close.Equals(close) && other.volume == volume;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplications wrap around instead of throwing in a checked
            // build.
            unchecked
            {
                int result = time.GetHashCode();
                result = (result * 397) ^ hi.GetHashCode();
                result = (result * 397) ^ low.GetHashCode();
                result = (result * 397) ^ open.GetHashCode();
                result = (result * 397) ^ close.GetHashCode();
                result = (result * 397) ^ volume.GetHashCode();
                return result;
            }
        }

        public static bool operator ==(HistoryBar left, HistoryBar right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(HistoryBar left, HistoryBar right)
        {
            return !left.Equals(right);
        }
    }
}
