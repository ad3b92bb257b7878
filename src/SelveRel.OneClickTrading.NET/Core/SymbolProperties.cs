/*
 * Pairs a symbol name that cannot be changed with a market depth that can be updated.
 */
namespace SelveRel.OneClickTrading.NET.Core
{
    internal class SymbolProperties
    {
        internal string MetaSymbolName { get; private set; }
        internal int Depth { get; set; }

        internal SymbolProperties(string metaSymbolName, int depth)
        {
            MetaSymbolName = metaSymbolName;
            Depth = depth;
        }
    }
}
