/*
 * A timestamped quote: a FeedTickId plus a Level2Collection book, with the best bid and best ask
 * read from the book. Constructors that take records go through the sorting Level2Collection
 * constructor, so they throw when either side of the book is empty. For the data contract only the
 * id and the records are written, and the private Level2Records setter rebuilds the book on read.
 * Full equality compares the id and the whole book, while the comparer from GetComparer(false)
 * looks only at the id and the best prices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ZalraVo.Common.Business;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public struct TickValue : IEquatable<TickValue>, ITimeStamped
    {
        [DataMember]
        private readonly FeedTickId id;
        /// <summary>
        /// Not a data member itself; it is serialized through Level2Records.
        /// </summary>
        private Level2Collection level2;

        public TickValue(DateTime time, IEnumerable<FeedLevel2Record> level2)
            : this(new FeedTickId(time), level2)
        {
        }

        public TickValue(FeedTickId id, IEnumerable<FeedLevel2Record> level2)
        {
            // Without this check, the foreach in the Level2Collection constructor would throw
            // NullReferenceException instead.
            if (level2 == null) throw new ArgumentNullException("level2");
            this.id = id;
            this.level2 = new Level2Collection(level2);
        }

        internal TickValue(FeedTickId id, Level2Value bestBid, Level2Value bestAsk)
        {
            this.id = id;
            level2 = new Level2Collection(bestBid, bestAsk);
        }

        /// <summary>
        /// Keeps the given collection as it is, so it may share a backing list with other
        /// collections.
        /// </summary>
        internal TickValue(FeedTickId id, Level2Collection level2)
        {
            this.id = id;
            this.level2 = level2;
        }

        public FeedTickId Id { get { return id; } }

        public DateTime Time { get { return id.Time; } }

        public FeedLevel2Record BestBid
        {
            get { return level2.BestBid; }
        }

        public FeedLevel2Record BestAsk
        {
            get { return level2.BestAsk; }
        }

        public Level2Collection Level2
        {
            get { return level2; }
        }

        public FeedLevel2Record GetBestLevel2Value(FxPriceType priceType)
        {
            // Any price type other than Bid returns the ask.
            if (priceType != FxPriceType.Bid)
                return BestAsk;

            return BestBid;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (obj.GetType() != typeof(TickValue)) return false;
            return Equals((TickValue)obj);
        }

        public bool Equals(TickValue other)
        {
            return other.id.Equals(id) && other.level2.Equals(level2);
        }

        public override int GetHashCode()
        {
            int result = id.GetHashCode();
            result = (result * 397) ^ level2.GetHashCode();
            return result;
        }

        public override string ToString()
        {
            // Joins the ToString of each record in book order: bids ascending, then asks
            // ascending.
            return string.Format("({0}: {1})", Id, string.Join(", ", level2));
        }

        /// <summary>
        /// Creates a new instance that holds only the best bid and the best ask.
        /// </summary>
        public TickValue GetTopOfTheBook()
        {
            // Builds a new two-entry list rather than a view into the existing one.
            return new TickValue(id, level2.BestBidValue, level2.BestAskValue);
        }

        public static bool operator ==(TickValue left, TickValue right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TickValue left, TickValue right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// true returns the default comparer, which uses Equals over the id and the whole book;
        /// false returns the best-prices comparer below.
        /// </summary>
        public static IEqualityComparer<TickValue> GetComparer(bool includeLevel2)
        {
            return includeLevel2 ? (IEqualityComparer<TickValue>)EqualityComparer<TickValue>.Default : BestPricesComparer.Instance;
        }

        /// <summary>
        /// The getter hands out the collection boxed as an IEnumerable, and the setter re-sorts the
        /// records into a new book.
        /// </summary>
        [DataMember]
        private IEnumerable<FeedLevel2Record> Level2Records
        {
            get { return level2; }
            set { level2 = new Level2Collection(value); }
        }

        private class BestPricesComparer : IEqualityComparer<TickValue>
        {
            private BestPricesComparer()
            {
            }

            /// <summary>
            /// Ticks with equal ids and equal best prices match even when their deeper levels
            /// differ.
            /// </summary>
            public bool Equals(TickValue x, TickValue y)
            {
                return x.Id.Equals(y.Id) && x.BestBid == y.BestBid && x.BestAsk == y.BestAsk;
            }

            public int GetHashCode(TickValue obj)
            {
                var result = obj.Id.GetHashCode();
                result = (result * 397) ^ obj.BestBid.GetHashCode();
                result = (result * 397) ^ obj.BestAsk.GetHashCode();
                return result;
            }

            public static readonly BestPricesComparer Instance = new BestPricesComparer();
        }
    }
}
