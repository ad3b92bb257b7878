// Stand-in for SelveRel.Extended's SymbolInfo and MarginCalcMode: a trading server's
// description of one symbol.
namespace SelveRel.Extended
{
    public enum MarginCalcMode
    {
        Forex,
        CFD,
        Futures,
        CFD_Index,
        CFD_Leverage
    }

    public class SymbolInfo
    {
        public string Name { get; set; }

        /// <summary>
        /// The currency the symbol's margin is held in (EUR for EUR/USD).
        /// </summary>
        public string Currency { get; set; }

        /// <summary>
        /// The currency the symbol's profit is settled in (USD for EUR/USD).
        /// </summary>
        public string SettlementCurrency { get; set; }

        /// <summary>
        /// Units in one lot, the contract size.
        /// </summary>
        public double RoundLot { get; set; }

        /// <summary>
        /// Share of the margin that hedged positions still need: 0 none, 1 all of it.
        /// </summary>
        public double MarginHedge { get; set; }

        public MarginCalcMode MarginCalcMode { get; set; }

        /// <summary>
        /// Multiplier applied to the margin of the symbol's calculation mode; read through
        /// Extensions.SymbolInfoExtensions.GetMarginFactor.
        /// </summary>
        public double MarginFactor { get; set; }
    }
}
