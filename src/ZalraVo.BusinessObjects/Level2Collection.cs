/*
 * An order-book snapshot stored as a range of a List of price-volume pairs. Bids come first in
 * ascending price order, then asks in ascending price order, so the best bid is the last bid and
 * the best ask is the first ask. Several collections can share one list through offset. AppendTo,
 * InsertTo and ReplaceAt copy the range into another list, which can then back new instances. The
 * enumerator turns the range back into FeedLevel2Record values and types each one as Bid or Ask by
 * its position. Serialization writes those records, and reading them back goes through the sorting
 * constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using ZalraVo.Common.Business;
using ZalraVo.Common.Collections;

namespace ZalraVo.BusinessObjects
{
    [CollectionDataContract]
    public struct Level2Collection : IEnumerable<FeedLevel2Record>, IEquatable<Level2Collection>, ISerializable
    {
        /// <summary>
        /// Orders by price only, ascending. Pairs with equal prices have no guaranteed order,
        /// because List.Sort is not stable.
        /// </summary>
        private static readonly IComparer<Level2Value> Comparer = 
            new GenericComparer<Level2Value>((x, y) => x.Price.CompareTo(y.Price));

        /// <summary>
        /// May be shared with other collections. This instance reads only the entries from offset
        /// up to offset plus bidCount plus askCount.
        /// </summary>
        private readonly List<Level2Value> level2Container;
        private readonly int offset;
        /// <summary>
        /// Byte counts cap each side at 255 entries.
        /// </summary>
        private readonly byte bidCount;
        private readonly byte askCount;

        /// <summary>
        /// A two-entry book: the bid at index 0 and the ask at index 1, which is the layout the
        /// best-value getters expect.
        /// </summary>
        internal Level2Collection(Level2Value bestBid, Level2Value bestAsk)
        {
            offset = 0;
            bidCount = 1;
            askCount = 1;
            level2Container = new List<Level2Value>(2) { bestBid, bestAsk };
        }

        /// <summary>
        /// Enumerates level2 twice, once for bids and once for asks, so it must yield the same
        /// records both times. Records of any other type are ignored. Example: bids 1.12, 1.10 and
        /// 1.11 with asks 1.14 and 1.13 give [1.10, 1.11, 1.12, 1.13, 1.14] with bidCount 3 and
        /// askCount 2. The best bid is then 1.12 at index 2 and the best ask is 1.13 at index 3.
        /// </summary>
        internal Level2Collection(IEnumerable<FeedLevel2Record> level2)
        {
            offset = 0;
            level2Container = new List<Level2Value>();

            foreach (var record in level2)
                if (record.Type == FxPriceType.Bid)
                    level2Container.Add(new Level2Value((Price)record.Price, record.Volume));

            // Convert.ToByte throws OverflowException when there are more than 255 bids.
            bidCount = Convert.ToByte(level2Container.Count);

            if (bidCount == 0)
                throw new InvalidOperationException("A single bid was not found in level2.");

            // Sorting happens before any asks are added, so this sort covers the bids only.
            level2Container.Sort(Comparer);

            foreach (var record in level2)
                if (record.Type == FxPriceType.Ask)
                    level2Container.Add(new Level2Value((Price)record.Price, record.Volume));

            askCount = Convert.ToByte(level2Container.Count - bidCount);

            if (askCount == 0)
                throw new InvalidOperationException("A single ask was not found in level2.");

            // Sorts only the ask range and leaves the bids in place.
            level2Container.Sort(bidCount, askCount, Comparer);
        }

        /// <summary>
        /// Wraps an existing list without copying it. The caller must pass a range that lies inside
        /// the list, with bids before asks and each side sorted ascending.
        /// </summary>
        internal Level2Collection(List<Level2Value> level2Container, int offset, byte bidCount, byte askCount)
        {
            this.level2Container = level2Container;
            this.offset = offset;
            this.bidCount = bidCount;
            this.askCount = askCount;
        }

        /// <summary>
        /// Runtime serialization path: the record array written by GetObjectData is rebuilt through
        /// the sorting constructor.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        private Level2Collection(SerializationInfo info, StreamingContext context)
            : this((FeedLevel2Record[])info.GetValue("Records", typeof(FeedLevel2Record[])))
        {
        }

        internal byte AskCount
        {
            get { return askCount; }
        }

        public FeedLevel2Record BestBid
        {
            get
            {
                Level2Value priceVolume = BestBidValue;
                return new FeedLevel2Record { Type = FxPriceType.Bid, Price = (decimal)priceVolume.Price, Volume = priceVolume.Volume };
            }
        }

        public FeedLevel2Record BestAsk
        {
            get
            {
                Level2Value priceVolume = BestAskValue;
                return new FeedLevel2Record { Type = FxPriceType.Ask, Price = (decimal)priceVolume.Price, Volume = priceVolume.Volume };
            }
        }

        /// <summary>
        /// Returns the struct enumerator, so a foreach over a Level2Collection variable does not
        /// box it.
        /// </summary>
        public Enumerator GetEnumerator()
        {
            int askOffset = offset + bidCount;
            int stopOffset = askOffset + askCount;
            return new Enumerator(level2Container, offset, askOffset, stopOffset);
        }

        IEnumerator<FeedLevel2Record> IEnumerable<FeedLevel2Record>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal byte BidCount
        {
            get { return bidCount; }
        }

        /// <summary>
        /// The highest bid, which is the last entry of the ascending bid range.
        /// </summary>
        internal Level2Value BestBidValue
        {
            get{ return level2Container[offset + bidCount - 1];}
        }

        /// <summary>
        /// The lowest ask, which is the first entry after the bids.
        /// </summary>
        internal Level2Value BestAskValue
        {
            get { return level2Container[offset + bidCount]; }
        }

        /// <summary>
        /// Copies the range onto the end of list. An OutOfMemoryException is rethrown with the
        /// list's count at the point of failure in its message.
        /// </summary>
        internal void AppendTo(List<Level2Value> list)
        {
            var count = offset + bidCount + askCount;

            try
            {
                for (var i = offset; i < count; i++)
                    list.Add(level2Container[i]);
            }
            catch (OutOfMemoryException ex)
            {
                throw new OutOfMemoryException("Failed to add " + list.Count + "th element to list.", ex);
            }
        }

        /// <summary>
        /// GetRange first copies the range into a new list, and then all of it is inserted at
        /// index.
        /// </summary>
        internal void InsertTo(int index, List<Level2Value> list)
        {
            list.InsertRange(index, level2Container.GetRange(offset, bidCount + askCount));
        }

        /// <summary>
        /// Overwrites entries from index onward. The list must already hold at least index plus
        /// bidCount plus askCount entries, or the indexer throws ArgumentOutOfRangeException.
        /// </summary>
        internal void ReplaceAt(int index, List<Level2Value> list)
        {
            var count = bidCount + askCount;
            var stopOffset = offset + count;
            var position = index;

            for (var i = offset; i < stopOffset; i++)
            {
                list[position] = level2Container[i];
                position++;
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (obj.GetType() != typeof(Level2Collection)) return false;
            return Equals((Level2Collection)obj);
        }

        /// <summary>
        /// Compares by content: both counts must match, and each pair must be equal position by
        /// position, whatever the offsets or backing lists are.
        /// </summary>
        public bool Equals(Level2Collection other)
        {
            if(other.bidCount != bidCount || other.askCount != askCount)
                return false;

            var stopOffset = offset + bidCount + askCount;

            for (int i = offset, j = other.offset; i < stopOffset; i++, j++)
                if (level2Container[i] != other.level2Container[j])
                    return false;

            return true;
        }

        /// <summary>
        /// Mixes in both counts and each pair in the range, so collections that are equal by Equals
        /// get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            int result = bidCount.GetHashCode();
            result = (result * 397) ^ askCount.GetHashCode();

            for (int i = offset; i < offset + bidCount + askCount; i++)
                result = (result * 397) ^ level2Container[i].GetHashCode();
           
            return result;
        }

        /// <summary>
        /// Writes the bids and then the asks, each in ascending price order, under the key that the
        /// serialization constructor reads.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            int count = bidCount + askCount;
            var records = new FeedLevel2Record[count];
            int position = 0;

            foreach (FeedLevel2Record record in this)
            {
                records[position] = record;
                position++;
            }

            info.AddValue("Records", records, typeof(FeedLevel2Record[]));
        }

        public static bool operator ==(Level2Collection left, Level2Collection right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Level2Collection left, Level2Collection right)
        {
            return !left.Equals(right);
        }

        public struct Enumerator : IEnumerator<FeedLevel2Record>
        {
            private readonly List<Level2Value> level2Container;
            private int position;
            private readonly int askOffset;
            private readonly int stopOffset;

            /// <summary>
            /// position starts one before the first entry, so the first MoveNext lands on that
            /// entry.
            /// </summary>
            internal Enumerator(List<Level2Value> level2Container, int startOffset, int askOffset, int stopOffset)
            {
                this.level2Container = level2Container;
                position = startOffset - 1;
                this.askOffset = askOffset;
                this.stopOffset = stopOffset;
            }

            public FeedLevel2Record Current
            {
                get
                {
                    if (position >= stopOffset)
                        return default(FeedLevel2Record);

                    // Entries before askOffset are typed Bid and the rest are typed Ask.
                    return new FeedLevel2Record()
                    {
                        Type = position < askOffset ? FxPriceType.Bid : FxPriceType.Ask,
                        Price = (decimal)level2Container[position].Price,
                        Volume = level2Container[position].Volume
                    };
                }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            /// <summary>
            /// Returns false once the next index would reach stopOffset, and leaves position on the
            /// last entry.
            /// </summary>
            public bool MoveNext()
            {
                int nextOffset = position + 1;

                if (nextOffset < stopOffset)
                {
                    position = nextOffset;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// To iterate again, a new enumerator must be taken from GetEnumerator.
            /// </summary>
            public void Reset()
            {
                throw new NotSupportedException();
            }

            public void Dispose()
            {   
            }
        }
    }

    [Serializable]
    internal struct Level2Value : IEquatable<Level2Value>
    {
        private readonly Price price;
        private readonly double volume;

        public Level2Value(Price price, double volume)
            : this()
        {
            this.price = price;
            this.volume = volume;
        }

        public double Volume
        {
            get { return volume; }
        }

        public Price Price
        {
            get { return price; }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (obj.GetType() != typeof(Level2Value)) return false;
            return Equals((Level2Value)obj);
        }

        /// <summary>
        /// Equal only when both price and volume match. Volume uses exact double equality.
        /// </summary>
        public bool Equals(Level2Value other)
        {
            return other.price.Equals(price) ? other.volume.Equals(volume) : false;
        }

        public override int GetHashCode()
        {
            return price.GetHashCode() * 397 ^ volume.GetHashCode();
        }

        public static bool operator ==(Level2Value left, Level2Value right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Level2Value left, Level2Value right)
        {
            return !left.Equals(right);
        }
    }
}
