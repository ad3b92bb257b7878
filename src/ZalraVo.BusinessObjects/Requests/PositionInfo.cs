/*
 * Describes one position for a symbol: long and short amounts, average price, value, commission
 * and swap. It also holds a balance with its currency, and the price currency with a conversion
 * rate.
 */
namespace ZalraVo.BusinessObjects.Requests
{
    using System;
    using System.Runtime.Serialization;
    using ZalraVo.Common.Business;
    using ZalraVo.Common;

    [DataContract]
    public class PositionInfo
    {
        [DataMember]
        public PositionReportType Type { get; set; }

        [DataMember]
        public String Symbol { get; set; }

        [DataMember]
        public String SymbolAlias { get; set; }

        /// <summary>
        /// Not a DataMember, so it is computed on each side instead of being sent. It falls back to
        /// Symbol only when SymbolAlias is null; an empty alias is still returned.
        /// </summary>
        public String SymbolAliasOrName => SymbolAlias ?? Symbol;

        [DataMember]
        public Decimal LongAmount { get; set; }

        [DataMember]
        public Decimal ShortAmount { get; set; }

        [DataMember]
        public Decimal AvgPrice { get; set; }

        [DataMember]
        public Decimal Value { get; set; }

        [DataMember]
        public String PriceCurrency { get; set; }

        [DataMember]
        public Decimal ConversionRate { get; set; }

        [DataMember]
        public Decimal Commission { get; set; }

        [DataMember]
        public Decimal Swap { get; set; }

        [DataMember]
        public Decimal Balance { get; set; }

        [DataMember]
        public String BalanceCurrency { get; set; }

        /// <summary>
        /// The only nullable amount here, so it can be left out while the others default to zero.
        /// </summary>
        [DataMember]
        public decimal? BalanceMovement { get; set; }
    }
}
