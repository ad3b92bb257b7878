/*
 * Describes per-group trading limits for a symbol on top of SymbolInfo. A new instance starts with
 * MaxTradeAmount 1000, MinTradeAmount 0, TradeAmountStep 0 and trading allowed, so a maintainer
 * who changes these changes what every unset group receives.
 */
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class GroupSymbolInfo : SymbolInfo
    {
        public GroupSymbolInfo() : base()
        {
            MaxTradeAmount = 1000;
            MinTradeAmount = 0;
            TradeAmountStep = 0;
            IsTradeAllowed = true;
        }

        [DataMember]
        public decimal MaxTradeAmount { get; set; }

        [DataMember]
        public decimal MinTradeAmount { get; set; }

        [DataMember]
        public decimal TradeAmountStep { get; set; }

        [DataMember]
        public bool IsTradeAllowed { get; set; }
    }
}
