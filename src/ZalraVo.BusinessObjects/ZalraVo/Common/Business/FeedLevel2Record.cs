/*
 * One price level of a quote, stored as a data contract value type: side, price and volume. The
 * price lives in a private Price field and is exposed as decimal through explicit conversions on
 * every get and set. Equality, hashing and the operators compare that stored field, the side and
 * the volume.
 */
using System;
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects;

namespace ZalraVo.Common.Business
{
    [DataContract]
    public struct FeedLevel2Record : IEquatable<FeedLevel2Record>
    {
        /// <summary>
        /// Equality and hashing use this field, so two records match when their converted prices
        /// are equal.
        /// </summary>
        private Price price;
        [DataMember]
        public FxPriceType Type { get; set; }
        [DataMember]
        public decimal Price
        {
            get { return (decimal)price; }
            set { price = (Price)value; }
        }
        [DataMember]
        public double Volume { get; set; }

        #region Comparison: Equals, GetHashCode, ToString, equality operators

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj.GetType() == typeof (FeedLevel2Record) && Equals((FeedLevel2Record) obj);
        }

        public bool Equals(FeedLevel2Record other)
        {
            // Volume uses double.Equals, which treats two NaN volumes as equal, unlike == on
            // doubles.
            return other.price.Equals(price) && other.Type == Type && other.Volume.Equals(Volume);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int result = price.GetHashCode();
                result = (result*397) ^ Type.GetHashCode();
                result = (result*397) ^ Volume.GetHashCode();
                return result;
            }
        }

        public override string ToString()
        {
            return Type + " " + Price + " " + Volume;
        }

        public static bool operator ==(FeedLevel2Record left, FeedLevel2Record right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(FeedLevel2Record left, FeedLevel2Record right)
        {
            return !left.Equals(right);
        }

        #endregion
    }
}
