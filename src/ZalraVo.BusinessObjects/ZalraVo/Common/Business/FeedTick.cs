/*
 * Models one quote for a symbol: an id, the order book depth as a list of level records, and the
 * best bid and ask picked from that list. Every constructor ends in the one taking a FeedTickId.
 * That constructor sorts the levels by side, then price, into an array and derives the best prices
 * from it. After deserialization the same derivation and a LastProcessedTime reset run again,
 * since those members are not serialized. Equality covers symbol, id and every level, while
 * GetComparer also offers a comparer that looks only at the best bid and ask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects;

namespace ZalraVo.Common.Business
{
    [DataContract]
    public class FeedTick : ITimeStamped, IEquatable<FeedTick>, IExtensibleDataObject
    {
        [NonSerialized]
        private ExtensionDataObject theData;

        public FeedTick(string symbol, DateTime time, decimal bid, double bidVolume, decimal ask, double askVolume)
            : this(
                symbol,
                new FeedTickId(time),
                new[]
                    {
                        new FeedLevel2Record {Type = FxPriceType.Bid, Price = bid, Volume = bidVolume},
                        new FeedLevel2Record {Type = FxPriceType.Ask, Price = ask, Volume = askVolume}
                    })
        {
        }

        /// <summary>
        /// Reuses another tick's symbol and levels under a new time. The old id's index is not
        /// carried over, so the new id has index 0.
        /// </summary>
        public FeedTick(FeedTick tick, DateTime time)
            : this(
                tick.Symbol,
                new FeedTickId(time),
                tick.Level2)
        {
        }

        public FeedTick(string symbol, DateTime time, IEnumerable<FeedLevel2Record> level2)
            : this(symbol, new FeedTickId(time), level2)
        {
        }

        public FeedTick(string symbol, DateTime time, byte timeIndex, IEnumerable<FeedLevel2Record> level2)
            : this(symbol, new FeedTickId(time, timeIndex), level2)
        {
        }

        /// <summary>
        /// Throws InvalidOperationException when the levels lack an ask or a bid. Throws
        /// ArgumentNullException from LINQ when level2 is null.
        /// </summary>
        public FeedTick(string symbol, FeedTickId id, IEnumerable<FeedLevel2Record> level2)
        {
            Symbol = symbol;
            Id = id;
            // Starts equal to the tick time; callers may change it later through the public
            // setter.
            LastProcessedTime = id.Time;
            // ToArray gives the tick its own array, so later changes to the caller's sequence do
            // not reach Level2.
            Level2 =
                level2.OrderBy(l => l.Type)
                      .ThenBy(l => l.Price)
                      .ToArray();
            FindBestPrices();
        }

        [DataMember]
        public string Symbol { get; private set; }

        [DataMember]
        public FeedTickId Id { get; private set; }

        public DateTime Time
        {
            get { return Id.Time; }
        }

        public DateTime LastProcessedTime { get; set; }

        /// <summary>
        /// Not data members; OnDeserialized recomputes them from Level2.
        /// </summary>
        public FeedLevel2Record BestAsk { get; private set; }

        public FeedLevel2Record BestBid { get; private set; }

        [DataMember]
        public IEnumerable<FeedLevel2Record> Level2 { get; private set; }

        /// <summary>
        /// Only Bid and Ask are accepted; any other side throws.
        /// </summary>
        public FeedLevel2Record GetRecord(FxPriceType priceType)
        {
            switch (priceType)
            {
                case FxPriceType.Bid:
                    return BestBid;

                case FxPriceType.Ask:
                    return BestAsk;

                default:
                    throw new ArgumentOutOfRangeException("priceType");
            }
        }

        /// <summary>
        /// With level2, the whole sorted depth goes into the value. Without it, only the best bid
        /// and best ask go in, each as its price converted to Price together with its volume.
        /// </summary>
        public TickValue GetValue(bool includeLevel2)
        {
            if (includeLevel2)
            {
                return new TickValue(Id, Level2);
            }
            var bid = BestBid;
            var ask = BestAsk;
            return new TickValue(Id, new Level2Value((Price)bid.Price, bid.Volume), new Level2Value((Price)ask.Price, ask.Volume));
        }


        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Serializers skip the constructor, so the derived members are rebuilt here.
            // LastProcessedTime falls back to the tick time because it is not serialized.
            LastProcessedTime = Time;
            FindBestPrices();
        }

        /// <summary>
        /// The lowest ask and the highest bid win, and every record whose side is not Ask counts as
        /// a bid. Strict comparisons keep the first of equal prices. Example: asks 1.2005 and
        /// 1.2003 with bids 1.2000 and 1.1998 give a best ask of 1.2003 and a best bid of 1.2000.
        /// </summary>
        private void FindBestPrices()
        {
            var ask = new FeedLevel2Record();
            var bid = new FeedLevel2Record();
            bool hasAsk = false;
            bool hasBid = false;
            foreach (var record in Level2)
            {
                if (record.Type == FxPriceType.Ask)
                {
                    if (!hasAsk || record.Price < ask.Price)
                    {
                        ask = record;
                        hasAsk = true;
                    }
                }
                else if (!hasBid || record.Price > bid.Price)
                {
                    bid = record;
                    hasBid = true;
                }
            }
            if (!hasAsk)
            {
                throw new InvalidOperationException("A single ask was not found in level2.");
            }
            if (!hasBid)
            {
                throw new InvalidOperationException("A single bid was not found in level2.");
            }
            BestAsk = ask;
            BestBid = bid;
        }

        #region Comparison: Equals, GetHashCode, ToString, equality operators
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == typeof (FeedTick) && Equals((FeedTick) obj);
        }

        public bool Equals(FeedTick other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Levels are compared in their stored order, which the constructor fixes by side and
            // price. The same levels supplied in a different order still compare equal, unless two
            // of them share both side and price.
            return Equals(other.Symbol, Symbol) && other.Id.Equals(Id) && other.Level2.SequenceEqual(Level2);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int result = Symbol.GetHashCode();
                result = (result*397) ^ Id.GetHashCode();
                // Hashes every level in stored order, matching the sequence comparison in Equals.
                foreach (var record in Level2)
                {
                    result = (result*397) ^ record.GetHashCode();
                }
                return result;
            }
        }

        public override string ToString()
        {
            return string.Format("({0}-{1}):({2})", Symbol, Id, string.Join(", ", Level2.Select(x => x.ToString())));
        }

        public static bool operator ==(FeedTick left, FeedTick right)
        {
            // object.Equals handles null on either side before calling the virtual Equals.
            return Equals(left, right);
        }

        public static bool operator !=(FeedTick left, FeedTick right)
        {
            return !Equals(left, right);
        }
        #endregion

        #region IExtensibleDataObject Members

        public virtual ExtensionDataObject ExtensionData
        {
            get
            {
                return theData;
            }
            set
            {
                theData = value;
            }
        }

        #endregion

        /// <summary>
        /// Without level2, ticks that differ only in deeper levels count as equal, because only
        /// symbol, id and best prices are compared. With level2, the default comparer uses the full
        /// Equals.
        /// </summary>
        public static IEqualityComparer<FeedTick> GetComparer(bool includeLevel2)
        {
            if (!includeLevel2)
            {
                return BestPricesComparer.Instance;
            }
            return EqualityComparer<FeedTick>.Default;
        }


        /// <summary>
        /// Single shared instance; the private constructor prevents any other instance from being
        /// created.
        /// </summary>
        private sealed class BestPricesComparer : IEqualityComparer<FeedTick>
        {
            public static readonly BestPricesComparer Instance = new BestPricesComparer();

            private BestPricesComparer()
            {
            }

            public bool Equals(FeedTick x, FeedTick y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(null, x)) return false;
                if (ReferenceEquals(null, y)) return false;
                // Best records are compared with the FeedLevel2Record operator, so side, price and
                // volume must all match.
                return Equals(x.Symbol, y.Symbol) && x.Id.Equals(y.Id) && x.BestBid == y.BestBid && x.BestAsk == y.BestAsk;
            }

            public int GetHashCode(FeedTick obj)
            {
                unchecked
                {
                    int result = obj.Symbol.GetHashCode();
                    result = (result * 397) ^ obj.Id.GetHashCode();
                    result = (result * 397) ^ obj.BestBid.GetHashCode();
                    result = (result * 397) ^ obj.BestAsk.GetHashCode();
                    return result;
                }
            }
        }
    }
}
