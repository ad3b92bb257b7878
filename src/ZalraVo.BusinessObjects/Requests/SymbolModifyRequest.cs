/*
 * A manager request to change a symbol's settings for a given ConfigVersion. Apart from
 * ConfigVersion, each field is a string or a nullable value, so a request can carry any subset of
 * settings with the rest left null. It mirrors SymbolNewRequest field for field, adding
 * NewSymbolName.
 */
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class SymbolModifyRequest : ManagerRequest
    {
        [DataMember]
        public int ConfigVersion { get; set; }
        [DataMember]
        public string SymbolName { get; set; }
        [DataMember]
        public string NewSymbolName { get; set; }
        [DataMember]
        public string Security { get; set; }
        [DataMember]
        public int? Precision { get; set; }
        [DataMember]
        public bool? TradeIsAllowed { get; set; }
        [DataMember]
        public MarginCalculationModes? MarginMode { get; set; }
        [DataMember]
        public ProfitCalculationModes? ProfitMode { get; set; }
        [DataMember]
        public int? ContractSize { get; set; }
        [DataMember]
        public double? MarginHedged { get; set; }
        [DataMember]
        public int? MarginFactor { get; set; }
        [DataMember]
        public bool? MarginStrongMode { get; set; }
        [DataMember]
        public string MarginCurrency { get; set; }
        [DataMember]
        public string ProfitCurrency { get; set; }
        [DataMember]
        public int? ColorRef { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public bool? SwapEnabled { get; set; }
        [DataMember]
        public float? SwapSizeShort { get; set; }
        [DataMember]
        public float? SwapSizeLong { get; set; }
        [DataMember]
        public bool? IsPrimary { get; set; }

        /// <summary>
        /// Parameters share their names with the properties; inside the object initializer the left
        /// side binds to the property and the right side to the parameter. Only the ten passed
        /// values are set, and TradeIsAllowed, MarginMode, ProfitMode, MarginHedged, MarginFactor,
        /// MarginStrongMode, ColorRef, SwapEnabled, SwapSizeShort and SwapSizeLong stay null.
        /// </summary>
        public static SymbolModifyRequest Create(int ConfigVersion, string SymbolName, string NewSymbolName, string Security, string MarginCurrency, string ProfitCurrency, int? Precision, int? ContractSize, string Description, bool? IsPrimary)
        {
            return new SymbolModifyRequest()
            {
                ConfigVersion = ConfigVersion,
                SymbolName = SymbolName,
                NewSymbolName = NewSymbolName,
                Security = Security,
                Precision = Precision,
                ContractSize = ContractSize,
                MarginCurrency = MarginCurrency,
                ProfitCurrency = ProfitCurrency,
                Description = Description,
                IsPrimary = IsPrimary,
            };
        }
    }
}
