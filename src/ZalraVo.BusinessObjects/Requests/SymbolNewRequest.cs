/*
 * A manager request to add a symbol for a given ConfigVersion, using the same fields as
 * SymbolModifyRequest but with non-nullable values. This means every setting is sent, and any that
 * callers do not set goes out as its type's default, such as false or 0.
 */
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class SymbolNewRequest : ManagerRequest
    {
        [DataMember]
        public int ConfigVersion { get; set; }
        [DataMember]
        public string SymbolName { get; set; }
        [DataMember]
        public string Security { get; set; }
        [DataMember]
        public int Precision { get; set; }
        [DataMember]
        public bool TradeIsAllowed { get; set; }
        [DataMember]
        public MarginCalculationModes MarginMode { get; set; }
        [DataMember]
        public ProfitCalculationModes ProfitMode { get; set; }
        [DataMember]
        public int ContractSize { get; set; }
        [DataMember]
        public double MarginHedged { get; set; }
        [DataMember]
        public int MarginFactor { get; set; }
        [DataMember]
        public bool MarginStrongMode { get; set; }
        [DataMember]
        public string MarginCurrency { get; set; }
        [DataMember]
        public string ProfitCurrency { get; set; }
        [DataMember]
        public int ColorRef { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public bool SwapEnabled { get; set; }
        [DataMember]
        public float SwapSizeShort { get; set; }
        [DataMember]
        public float SwapSizeLong { get; set; }
        [DataMember]
        public bool IsPrimary { get; set; }

        /// <summary>
        /// Beyond the passed values, Create fixes trading as allowed, Forex margin and profit
        /// modes, MarginHedged 0.0, MarginFactor 1, MarginStrongMode true and a constant ColorRef.
        /// SwapEnabled, SwapSizeShort and SwapSizeLong are not set, so they stay false and 0.
        /// Changing a literal here changes every symbol created through this method.
        /// </summary>
        public static SymbolNewRequest Create(int ConfigVersion, string SymbolName, string Security, string MarginCurrency, string ProfitCurrency, int Precision, int ContractSize, string Description, bool IsPrimary)
        {
            return new SymbolNewRequest()
            {
                ConfigVersion = ConfigVersion,
                SymbolName = SymbolName,
                Security = Security,
                Precision = Precision,
                TradeIsAllowed = true,
                MarginMode = MarginCalculationModes.Forex,
                ProfitMode = ProfitCalculationModes.Forex,
                ContractSize = ContractSize,
                MarginHedged = 0.0,
                MarginFactor = 1,
                MarginStrongMode = true,
                MarginCurrency = MarginCurrency,
                ProfitCurrency = ProfitCurrency,
                ColorRef = 13499135,
                Description = Description,
                IsPrimary = IsPrimary,
            };
        }
    }
}
