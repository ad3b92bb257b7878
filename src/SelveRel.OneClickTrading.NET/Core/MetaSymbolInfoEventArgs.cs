/*
 * Event data whose constructor fetches fifteen values for a handle through
 * Converter.MetaSymbolInfoFromHandle and copies them into read-only properties. Construction
 * performs the call itself, so a failed call throws out of the constructor and no instance is
 * produced.
 */
using System;
using SelveRel.OneClickTrading.NET.Core.Generated;
using SelveRel.Lrp;

namespace SelveRel.OneClickTrading.NET.Core
{
    internal class MetaSymbolInfoEventArgs : EventArgs
    {
        #region Constructors

        internal MetaSymbolInfoEventArgs(LPtr handle, Converter converter)
        {
            // Callers never see these zero starting values: the call assigns every out argument,
            // and if it throws, the constructor does not finish.
            double bid = 0;
            double ask = 0;
            double low = 0;
            double high = 0;
            double buyPos = 0;
            double sellPos = 0;
            double buyAvg = 0;
            double sellAvg = 0;
            double pl = 0;
            double swapBuy = 0;
            double swapSell = 0;
            string accCurrency = String.Empty;
            double mrgn = 0;
            double mrgnLvl = 0;
            double equity = 0;

            // Out arguments bind by position, so this list must stay in the converter's parameter
            // order. Swapping two doubles would still compile but would silently exchange their
            // values.
            converter.MetaSymbolInfoFromHandle(handle, out bid, out ask, out low, out high, out buyPos, out
                                                                                                 sellPos, out buyAvg, out sellAvg, out pl, out
                                                                                                                                                swapBuy, out swapSell, out accCurrency, out
                                                                                                                                                                                            mrgn, out mrgnLvl, out equity);
            Bid = bid;
            Ask = ask;
            Low = low;
            High = high;
            BuyPos = buyPos;
            SellPos = sellPos;
            BuyAvg = buyAvg;
            SellAvg = sellAvg;
            PL = pl;
            SwapBuy = swapBuy;
            SwapSell = swapSell;
            AccCurrency = accCurrency;
            // Mrgn and MrgnLvl are stored as received; nothing here recomputes the level from
            // margin and equity.
            Mrgn = mrgn;
            MrgnLvl = mrgnLvl;
            Equity = equity;
        }

        #endregion

        #region Properties

        internal double Bid { get; private set; }

        internal double Ask { get; private set; }

        internal double Low { get; private set; }

        internal double High { get; private set; }

        internal double BuyPos { get; private set; }

        internal double SellPos { get; private set; }

        internal double BuyAvg { get; private set; }

        internal double SellAvg { get; private set; }

        internal double PL { get; private set; }

        internal double SwapBuy { get; private set; }

        internal double SwapSell { get; private set; }

        internal string AccCurrency { get; private set; }

        internal double Mrgn { get; private set; }

        internal double MrgnLvl { get; private set; }

        internal double Equity { get; private set; }
        #endregion
    }
}
