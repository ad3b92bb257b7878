/*
 * Data contract for one bid/ask quote, with Clone and conversions to and from FeedTick.
 * LastProcessedTime has no DataMember, so it is not serialized, yet Clone and Convert(FeedTick)
 * both keep it.
 */
using System;
using System.Runtime.Serialization;
using ZalraVo.Common.Business;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class SymbolTick : IExtensibleDataObject
    {
        [DataMember]
        public string Symbol;
        [DataMember]
        public DateTime Time;
        [DataMember]
        public decimal Bid;
        [DataMember]
        public decimal Ask;

        public DateTime LastProcessedTime;
        

        public SymbolTick Clone()
        {
            return new SymbolTick()
            {
                Symbol = this.Symbol,
                Time = this.Time,
                Bid = this.Bid,
                Ask = this.Ask,
                LastProcessedTime = this.LastProcessedTime,
            };
        }

        public static SymbolTick Convert(FeedTick tick)
        {
            // Only the Price of BestBid and BestAsk is taken from the FeedTick.
            return new SymbolTick()
            {
                Symbol = tick.Symbol,
                Time = tick.Time,
                Bid = tick.BestBid.Price,
                Ask = tick.BestAsk.Price,
                LastProcessedTime = tick.LastProcessedTime,
            };
        }

        public static FeedTick Convert(SymbolTick tick)
        {
            // Passes 0 as the fourth and sixth constructor arguments, and LastProcessedTime is not
            // passed.
            var result = new FeedTick(tick.Symbol, tick.Time, tick.Bid, 0,tick.Ask,0);
            return result;
        }

        #region Class IExtensibleDataObject

        /// <summary>
        /// Holds unknown members read during data-contract deserialization so that they are written
        /// back on serialization.
        /// </summary>
        [NonSerialized]
        ExtensionDataObject theData;

        public virtual ExtensionDataObject ExtensionData
        {
            get { return this.theData; }
            set { this.theData = value; }
        }

        #endregion
    }
}
