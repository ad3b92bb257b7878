/*
 * Plain data for one trading symbol, filled by FdkConverter.ToClientSymbol from library symbol
 * info; MetaSymbolName holds the transformed name.
 */
namespace SelveRel.OneClickTrading.NET.Core
{
    public class Symbol
    {
        public string DataFeedSymbolName { get; set; }
        public string MetaSymbolName { get; set; }
        public string MarginCurrency { get; set; }
        public string ProfitCurrency { get; set; }
        public int ContractSize { get; set; }
        public double MarginHedge { get; set; }
        public MarginCalculationMode MarginCalcMode { get; set; }
        public double MarginFactor { get; set; }
    }
}
