using System;
using System.Runtime.Serialization;
using ZalraVo.Common.Time;

namespace ZalraVo.BusinessObjects
{
    /// <summary>
    /// A bar timeframe: a number of seconds, minutes, hours, days or calendar months, kept in the
    /// largest of these units that divides it, so (Minute, 60) equals (Hour, 1) and (Day, 7) equals
    /// (Week, 1). Fixed-length periods are counted from DateTime.MinValue, a Monday, so weeks
    /// start on Monday; month periods start on the first of a month, counted from January of year
    /// 1. None is the tick level: it has no length, sorts first and every periodicity derives from
    /// it. Periodicities order by length; the text form is the acronym clients send ("M1", "H4",
    /// "D1", "W1", "MN1").
    /// </summary>
    [Serializable, DataContract]
    public struct Periodicity : IComparable<Periodicity>, IEquatable<Periodicity>
    {
        /// <summary>
        /// 400 Gregorian years hold 146097 days in 4800 months; used only to order and measure
        /// month periods against fixed ones.
        /// </summary>
        private const long AverageMonthTicks = TimeSpan.TicksPerDay * 146097 / 4800;

        public static readonly Periodicity None = new Periodicity();

        /// <summary>
        /// Bounds of a whole-range query; a year of room is left on each side, so a storage period
        /// around them stays inside DateTime's range.
        /// </summary>
        public static readonly DateTime MinTimeLimit = new DateTime(2, 1, 1);
        public static readonly DateTime MaxTimeLimit = new DateTime(9998, 1, 1);

        private static readonly TimeInterval[] NamedIntervals =
        {
            TimeInterval.Minutes5, TimeInterval.Minutes15, TimeInterval.Minutes30, TimeInterval.Hour4, TimeInterval.Hours8,
            TimeInterval.Week, TimeInterval.Months3, TimeInterval.Months6, TimeInterval.Year
        };

        /// <summary>
        /// None, Second, Minute, Hour, Day or Month.
        /// </summary>
        [DataMember(Name = "Unit")]
        private TimeInterval unit;

        [DataMember(Name = "Count")]
        private int count;

        /// <summary>
        /// count intervals make one period; None or Tick give Periodicity.None.
        /// </summary>
        public Periodicity(TimeInterval interval, int count)
        {
            if (count < 1)
                throw new ArgumentOutOfRangeException("count", count, "The count must be positive.");

            int amount;
            var baseUnit = interval.GetUnit(out amount);
            amount *= count;
            if (baseUnit == TimeInterval.Second && amount % 60 == 0)
            {
                baseUnit = TimeInterval.Minute;
                amount /= 60;
            }
            if (baseUnit == TimeInterval.Minute && amount % 60 == 0)
            {
                baseUnit = TimeInterval.Hour;
                amount /= 60;
            }
            if (baseUnit == TimeInterval.Hour && amount % 24 == 0)
            {
                baseUnit = TimeInterval.Day;
                amount /= 24;
            }

            unit = baseUnit;
            this.count = amount;
        }

        /// <summary>
        /// The interval that is one such period (M5 gives Minutes5, W1 Week), else the unit (M7
        /// gives Minute).
        /// </summary>
        public TimeInterval Interval
        {
            get
            {
                foreach (var named in NamedIntervals)
                {
                    int amount;
                    if (named.GetUnit(out amount) == unit && amount == count)
                        return named;
                }
                return unit;
            }
        }

        public DateTime GetPeriodStartTime(DateTime time)
        {
            if (unit == TimeInterval.None)
                return time;

            if (unit == TimeInterval.Month)
            {
                var months = (time.Year - 1) * 12 + time.Month - 1;
                months -= months % count;
                return new DateTime(months / 12 + 1, months % 12 + 1, 1, 0, 0, 0, time.Kind);
            }

            var length = FixedTicks;
            return new DateTime(time.Ticks - time.Ticks % length, time.Kind);
        }

        public bool ValidatePeriodStartTime(DateTime time)
        {
            return GetPeriodStartTime(time) == time;
        }

        /// <summary>
        /// True when every period start of this is a period start of parent, so bars of parent
        /// merge into bars of this; true for this itself. MN1 derives from D1 and H1, not from W1.
        /// </summary>
        public bool CanBeDerivedFrom(Periodicity parent)
        {
            if (parent.unit == TimeInterval.None)
                return true;
            if (unit == TimeInterval.None)
                return false;
            if (unit == TimeInterval.Month)
                return parent.unit == TimeInterval.Month ? count % parent.count == 0 : TimeSpan.TicksPerDay % parent.FixedTicks == 0;
            return parent.unit != TimeInterval.Month && FixedTicks % parent.FixedTicks == 0;
        }

        private long FixedTicks
        {
            get
            {
                switch (unit)
                {
                    case TimeInterval.Second:
                        return TimeSpan.TicksPerSecond * count;
                    case TimeInterval.Minute:
                        return TimeSpan.TicksPerMinute * count;
                    case TimeInterval.Hour:
                        return TimeSpan.TicksPerHour * count;
                    case TimeInterval.Day:
                        return TimeSpan.TicksPerDay * count;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// A month period counts as its average length.
        /// </summary>
        private long LengthTicks
        {
            get { return unit == TimeInterval.Month ? AverageMonthTicks * count : FixedTicks; }
        }

        public int CompareTo(Periodicity other)
        {
            var result = LengthTicks.CompareTo(other.LengthTicks);
            return result != 0 ? result : unit.CompareTo(other.unit);
        }

        public bool Equals(Periodicity other)
        {
            return unit == other.unit && count == other.count;
        }

        public override bool Equals(object obj)
        {
            return obj is Periodicity && Equals((Periodicity)obj);
        }

        public override int GetHashCode()
        {
            return (int)unit * 397 ^ count;
        }

        public override string ToString()
        {
            switch (unit)
            {
                case TimeInterval.Second:
                    return "S" + count;
                case TimeInterval.Minute:
                    return "M" + count;
                case TimeInterval.Hour:
                    return "H" + count;
                case TimeInterval.Day:
                    return count % 7 == 0 ? "W" + count / 7 : "D" + count;
                case TimeInterval.Month:
                    return "MN" + count;
                default:
                    return "None";
            }
        }

        public static bool operator ==(Periodicity left, Periodicity right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Periodicity left, Periodicity right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// One period later; months follow the calendar, None adds nothing.
        /// </summary>
        public static DateTime operator +(DateTime time, Periodicity periodicity)
        {
            return time.Add(periodicity.unit, periodicity.count);
        }

        public static DateTime operator -(DateTime time, Periodicity periodicity)
        {
            return time.Add(periodicity.unit, -periodicity.count);
        }

        public static explicit operator Periodicity(TimeInterval interval)
        {
            return new Periodicity(interval, 1);
        }

        /// <summary>
        /// The length of one period; a month period gives its average length.
        /// </summary>
        public static explicit operator TimeSpan(Periodicity periodicity)
        {
            return new TimeSpan(periodicity.LengthTicks);
        }
    }
}
