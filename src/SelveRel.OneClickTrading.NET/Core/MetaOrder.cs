/*
 * Plain property bag for one order. The first nine properties are the fields TypesSerializer reads
 * and writes, in that order; OrderOpenUtcTime and MarginRate are not carried in the buffer.
 */
using System;

namespace SelveRel.OneClickTrading.NET.Core
{
    internal class MetaOrder
    {
        internal string Symbol { get; set; }

        internal int OrderType { get; set; }

        internal int MarginCalcMode { get; set; }

        internal double OrderVolume { get; set; }

        internal int OrderOpenTime { get; set; }

        internal double OrderOpenPrice { get; set; }

        internal double ContractSize { get; set; }

        internal double InitialMargin { get; set; }

        internal double TickSize { get; set; }

        internal DateTime OrderOpenUtcTime { get; set; }

        internal double MarginRate { get; set; }

        public MetaOrder() { }
    }
}
