/*
 * Fetches the symbol for a handle through Converter.MetaUnsubscribeOnSymbolFromHandle at
 * construction and keeps it read-only; a failing call throws out of the constructor.
 */
using System;
using SelveRel.OneClickTrading.NET.Core.Generated;
using SelveRel.Lrp;

namespace SelveRel.OneClickTrading.NET.Core
{
    internal class MetaUnsubscribeOnSymbolEventArgs : EventArgs
    {
        internal MetaUnsubscribeOnSymbolEventArgs(LPtr handle, Converter converter)
        {
            string symbol;

            converter.MetaUnsubscribeOnSymbolFromHandle(handle, out symbol);
            Symbol = symbol;
            
        }

        internal string Symbol { get; private set; }
    }
}
