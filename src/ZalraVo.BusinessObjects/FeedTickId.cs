/*
 * Identifies a feed tick by a timestamp cut to whole milliseconds plus a one-byte index that
 * separates ticks in the same millisecond. The constructor and the post-deserialization hook both
 * apply the cut, so the stored time carries no sub-millisecond ticks after either path. Equality
 * and hashing use time and index, and ordering compares time first, then index. ToString and Parse
 * convert to and from invariant-culture text, adding the index after a dash only when it is
 * non-zero.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [Serializable]
    public struct FeedTickId : IEquatable<FeedTickId>, IComparable<FeedTickId>
    {
        /// <summary>
        /// Parse accepts only DateTimeFormat, so text written with the short time format cannot be
        /// read back.
        /// </summary>
        public const string DateFormat = "yyyy.MM.dd";
        public const string TimeFormat = "HH:mm:ss.fff";
        public const string DateTimeFormat = DateFormat + " " + TimeFormat;
        private const string IndexSeparator = "-";

        /// <summary>
        /// Not readonly because OnDeserialized must rewrite it after a serializer fills the fields
        /// directly.
        /// </summary>
        private DateTime time;
        private readonly byte index;

        public FeedTickId(DateTime time) : this(time, 0) { }

        public FeedTickId(DateTime time, byte index)
        {
            // A DateTime tick is 100 ns, so 10000 ticks make one millisecond and the remainder is
            // dropped. For example, a time of 12:00:00.1234567 has remainder 4567 and keeps
            // 12:00:00.123.
            var ticksToRound = time.Ticks % 10000;
            this.time = ticksToRound == 0 ? time : time.AddTicks(-ticksToRound);
            this.index = index;
        }

        public DateTime Time
        {
            get { return time; }
        }

        public byte Index
        {
            get { return index; }
        }

        /// <summary>
        /// Ticks in the same millisecond therefore sort by their index.
        /// </summary>
        public int CompareTo(FeedTickId other)
        {
            var timeResult = time.CompareTo(other.time);
            if (timeResult != 0)
            {
                return timeResult;
            }
            return index.CompareTo(other.index);
        }

        public override string ToString()
        {
            return ToString(false);
        }

        public string ToString(bool useShortTimeFormat)
        {
            var timeStr = time.ToString(useShortTimeFormat ? TimeFormat : DateTimeFormat, CultureInfo.InvariantCulture);
            // Index 0 adds no suffix, which Parse reads back as index 0. Index 5 appends "-5" to
            // the time text.
            return index == 0 ? timeStr : timeStr + IndexSeparator + index;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // Requires the exact FeedTickId type, so any other boxed value compares unequal.
            return obj.GetType() == typeof (FeedTickId) && Equals((FeedTickId) obj);
        }

        public bool Equals(FeedTickId other)
        {
            return other.time.Equals(time) && other.index == index;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (time.GetHashCode()*397) ^ index.GetHashCode();
            }
        }

        public static bool operator ==(FeedTickId left, FeedTickId right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(FeedTickId left, FeedTickId right)
        {
            return !left.Equals(right);
        }

        public static bool operator <(FeedTickId left, FeedTickId right)
        {
            return left.CompareTo(right) < 0;
        }

        public static bool operator >(FeedTickId left, FeedTickId right)
        {
            return left.CompareTo(right) > 0;
        }

        public static bool operator <=(FeedTickId left, FeedTickId right)
        {
            return left.CompareTo(right) <= 0;
        }

        public static bool operator >=(FeedTickId left, FeedTickId right)
        {
            return left.CompareTo(right) >= 0;
        }

        public static FeedTickId Parse(string s)
        {
            // The date and time formats contain dots, spaces and colons but no dash, so the first
            // dash can only be the index separator.
            var indexSeparatorIndex = s.IndexOf(IndexSeparator, StringComparison.Ordinal);
            // The text is read as UTC and the result has Utc kind, regardless of the local time
            // zone.
            const DateTimeStyles dateTimeStyles = DateTimeStyles.AdjustToUniversal |
                                                  DateTimeStyles.AssumeUniversal;
            if (indexSeparatorIndex < 0)
            {
                return new FeedTickId(DateTime.ParseExact(s, DateTimeFormat, CultureInfo.InvariantCulture,
                                                      dateTimeStyles));
            }
            var time = DateTime.ParseExact(s.Substring(0, indexSeparatorIndex), DateTimeFormat,
                                       CultureInfo.InvariantCulture, dateTimeStyles);
            var indexSubstrIndex = indexSeparatorIndex + IndexSeparator.Length;
            byte index;
            // A dash followed by nothing, by non-digits or by a value above 255 fails here and
            // raises FormatException. A malformed time part throws from ParseExact before this
            // point.
            if (indexSubstrIndex < s.Length && byte.TryParse(s.Substring(indexSubstrIndex), out index))
            {
                return new FeedTickId(time, index);
            }
            throw new FormatException("Unexpected tick id index.");
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Serializers set fields without running the constructor, so the millisecond cut is
            // repeated here.
            var ticksToRound = time.Ticks % 10000;
            if (ticksToRound != 0)
            {
                time = time.AddTicks(-ticksToRound);
            }
        }
    }
}
