/*
 * Immutable pair of two values with value equality, so it can serve as a dictionary key or set
 * element. Each member is compared with object.Equals, so two null members count as equal, and the
 * hash combines the hashes of both members.
 */
using System;

namespace ZalraVo.Common.Collections
{
    public struct ValuePair<T1, T2> : IEquatable<ValuePair<T1, T2>>
    {
        private readonly T1 first;
        private readonly T2 second;

        public ValuePair(T1 first, T2 second)
        {
            this.first = first;
            this.second = second;
        }

        public T2 Second
        {
            get { return second; }
        }

        public T1 First
        {
            get { return first; }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // Only a boxed pair with the same two type arguments can be equal; any other type,
            // including another pair instantiation, returns false.
            if (obj.GetType() != typeof(ValuePair<T1, T2>)) return false;
            return Equals((ValuePair<T1, T2>)obj);
        }

        public bool Equals(ValuePair<T1, T2> other)
        {
            return object.Equals(other.first, first) && object.Equals(other.second, second);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Null members hash as 0; the first hash is multiplied by 397 and XORed with the
                // second, and unchecked lets the multiplication wrap instead of throwing.
                return ((first == null ? 0 : first.GetHashCode()) * 397) ^ (second == null ? 0 : second.GetHashCode());
            }
        }

        public static bool operator ==(ValuePair<T1, T2> left, ValuePair<T1, T2> right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ValuePair<T1, T2> left, ValuePair<T1, T2> right)
        {
            return !left.Equals(right);
        }
    }
}
