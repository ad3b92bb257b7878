/*
 * An immutable pair of bounds whose constructor rejects a start that compares greater than the
 * end, so a constructed range has Start <= End, with equal bounds allowed. Equality and hashing
 * use both bounds.
 */
using System;

namespace ZalraVo.Server.QuoteHistory.Engine
{
    public struct RangeLimits<T> : IEquatable<RangeLimits<T>>
        where T : IComparable<T>
    {
        private readonly T start;
        private readonly T end;

        public RangeLimits(T start, T end)
        {
            if (start.CompareTo(end) > 0)
                throw new ArgumentException("Start is not <= end.");

            this.start = start;
            this.end = end;
        }

        public T Start { get { return this.start; } }

        public T End { get { return this.end; } }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            // An exact type check, so a boxed RangeLimits of a different T never compares equal.
            if (obj.GetType() != typeof(RangeLimits<T>))
                return false;
            return Equals((RangeLimits<T>)obj);
        }

        public bool Equals(RangeLimits<T> other)
        {
            return Equals(other.start, start) && Equals(other.end, end);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying start's hash by 397 before the XOR keeps (a, b) and (b, a) from
                // always hashing alike.
                return (start.GetHashCode() * 397) ^ end.GetHashCode();
            }
        }

        public static bool operator ==(RangeLimits<T> left, RangeLimits<T> right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(RangeLimits<T> left, RangeLimits<T> right)
        {
            return !left.Equals(right);
        }
    }
}
