/*
 * Fetches the symbol and depth for a handle through Converter.MetaSubscribeOnSymbolFromHandle at
 * construction and keeps them read-only; a failing call throws out of the constructor.
 */
using System;
using SelveRel.OneClickTrading.NET.Core.Generated;
using SelveRel.Lrp;

namespace SelveRel.OneClickTrading.NET.Core
{
    internal class MetaSubscribeOnSymbolEventArgs : EventArgs
    {
        internal MetaSubscribeOnSymbolEventArgs(LPtr handle, Converter converter)
        {
            string symbol;
            int depth;

            converter.MetaSubscribeOnSymbolFromHandle(handle, out symbol, out depth);
            Symbol = symbol;
            Depth = depth;
        }

        internal string Symbol { get; private set; }

        internal int Depth { get; private set; }
    }
}
