// Stand-in for SelveRel.Extended's extension methods on its types.
namespace SelveRel.Extended.Extensions
{
    public static class SymbolInfoExtensions
    {
        public static double GetMarginFactor(this SymbolInfo symbol)
        {
            return symbol.MarginFactor;
        }
    }
}
