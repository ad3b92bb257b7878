using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZalraVo.Common.Time
{
    /// <summary>
    /// DateTime arithmetic and text by TimeInterval. Every interval is a count of one unit: None,
    /// Second, Minute, Hour, Day or Month; months, quarters and years follow the calendar, a week
    /// is seven days.
    /// </summary>
    public static class DateTimeExtensions
    {
        private static readonly Dictionary<TimeInterval, KeyValuePair<TimeInterval, int>> Units = new Dictionary<TimeInterval, KeyValuePair<TimeInterval, int>>
        {
            { TimeInterval.None, new KeyValuePair<TimeInterval, int>(TimeInterval.None, 0) },
            { TimeInterval.Second, new KeyValuePair<TimeInterval, int>(TimeInterval.Second, 1) },
            { TimeInterval.Minute, new KeyValuePair<TimeInterval, int>(TimeInterval.Minute, 1) },
            { TimeInterval.Minutes5, new KeyValuePair<TimeInterval, int>(TimeInterval.Minute, 5) },
            { TimeInterval.Minutes15, new KeyValuePair<TimeInterval, int>(TimeInterval.Minute, 15) },
            { TimeInterval.Minutes30, new KeyValuePair<TimeInterval, int>(TimeInterval.Minute, 30) },
            { TimeInterval.Hour, new KeyValuePair<TimeInterval, int>(TimeInterval.Hour, 1) },
            { TimeInterval.Hour4, new KeyValuePair<TimeInterval, int>(TimeInterval.Hour, 4) },
            { TimeInterval.Hours8, new KeyValuePair<TimeInterval, int>(TimeInterval.Hour, 8) },
            { TimeInterval.Day, new KeyValuePair<TimeInterval, int>(TimeInterval.Day, 1) },
            { TimeInterval.Week, new KeyValuePair<TimeInterval, int>(TimeInterval.Day, 7) },
            { TimeInterval.Month, new KeyValuePair<TimeInterval, int>(TimeInterval.Month, 1) },
            { TimeInterval.Months3, new KeyValuePair<TimeInterval, int>(TimeInterval.Month, 3) },
            { TimeInterval.Months6, new KeyValuePair<TimeInterval, int>(TimeInterval.Month, 6) },
            { TimeInterval.Year, new KeyValuePair<TimeInterval, int>(TimeInterval.Month, 12) }
        };

        /// <summary>
        /// The unit the interval is counted in, e.g. Hour4 gives Hour and count 4. Infinite has no
        /// length and throws.
        /// </summary>
        public static TimeInterval GetUnit(this TimeInterval interval, out int count)
        {
            KeyValuePair<TimeInterval, int> unit;
            if (!Units.TryGetValue(interval, out unit))
                throw new ArgumentOutOfRangeException("interval", interval, "The interval has no length.");
            count = unit.Value;
            return unit.Key;
        }

        /// <summary>
        /// Adds count intervals (a negative count subtracts). None adds nothing.
        /// </summary>
        public static DateTime Add(this DateTime time, TimeInterval interval, int count)
        {
            int unitCount;
            var unit = interval.GetUnit(out unitCount);
            count *= unitCount;
            switch (unit)
            {
                case TimeInterval.Second:
                    return time.AddTicks(TimeSpan.TicksPerSecond * count);
                case TimeInterval.Minute:
                    return time.AddTicks(TimeSpan.TicksPerMinute * count);
                case TimeInterval.Hour:
                    return time.AddTicks(TimeSpan.TicksPerHour * count);
                case TimeInterval.Day:
                    return time.AddTicks(TimeSpan.TicksPerDay * count);
                case TimeInterval.Month:
                    return time.AddMonths(count);
                default:
                    return time;
            }
        }

        /// <summary>
        /// Invariant text down to the interval's unit, e.g. "2015-03-02 10" for Hour4 and "2015"
        /// for a year; None and Infinite give milliseconds.
        /// </summary>
        public static string ToString(this DateTime time, TimeInterval interval)
        {
            KeyValuePair<TimeInterval, int> unit;
            Units.TryGetValue(interval, out unit);
            string format;
            switch (unit.Key)
            {
                case TimeInterval.Month:
                    format = unit.Value % 12 == 0 ? "yyyy" : "yyyy-MM";
                    break;
                case TimeInterval.Day:
                    format = "yyyy-MM-dd";
                    break;
                case TimeInterval.Hour:
                    format = "yyyy-MM-dd HH";
                    break;
                case TimeInterval.Minute:
                    format = "yyyy-MM-dd HH:mm";
                    break;
                case TimeInterval.Second:
                    format = "yyyy-MM-dd HH:mm:ss";
                    break;
                default:
                    format = "yyyy-MM-dd HH:mm:ss.fff";
                    break;
            }
            return time.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
