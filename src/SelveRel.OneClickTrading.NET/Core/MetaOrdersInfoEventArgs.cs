/*
 * Event data built by calling the client: the constructor runs Converter.MetaOrdersInfoFromHandle
 * on the handle and copies the five results into read-only properties. Creating an instance
 * therefore performs the call and can throw whatever that call throws; a null converter throws
 * NullReferenceException.
 */
using System;
using SelveRel.OneClickTrading.NET.Core.Generated;
using SelveRel.Lrp;

namespace SelveRel.OneClickTrading.NET.Core
{
    internal class MetaOrdersInfoEventArgs : EventArgs
    {
        internal MetaOrdersInfoEventArgs(LPtr handle, Converter converter)
        {
            int serverTime;
            int leverage;
            Double equity;
            string accCurrency;
            MetaOrder[] orders;

            converter.MetaOrdersInfoFromHandle(handle, out serverTime, out leverage, out equity, out accCurrency, out orders);
            ServerTime = serverTime;
            Leverage = leverage;
            Equity = equity;
            AccCurrency = accCurrency;
            Orders = orders;
        }

        internal int ServerTime { get; private set; }

        internal int Leverage { get; private set; }

        internal Double Equity { get; private set; }

        internal string AccCurrency { get; private set; }

        internal MetaOrder[] Orders { get; private set; }
    }
}
