/*
 * Holds the fixed English prompt texts that ask the user to confirm market orders, closes and
 * pending-order deletions, plus one error text for when the price feed is not ready. All are
 * compile-time constants, so their values are copied into each caller within the assembly.
 */
namespace SelveRel.OneClickTrading.NET.ChartModel
{
    internal static class StringConst
    {
        internal const string _AskSell = "Are you sure to Sell by market?";
        internal const string _AskBuy = "Are you sure to Buy by market?";
        internal const string _AskCloseAll = "Are you sure to Close all orders?";
        internal const string _AskCP = "Are you sure to Close all profit orders?";
        internal const string _AskCL = "Are you sure to Close all loss orders?";
        internal const string _AskCB = "Are you sure to Close all Buy orders?";
        /// <summary>
        /// Despite its name, _AskCsSimple asks about closing Sell orders, while _AskCS below asks
        /// about closing all orders partially.
        /// </summary>
        internal const string _AskCsSimple = "Are you sure to Close all Sell orders?";
        internal const string _AskCS = "Are you sure to Close partially all orders?";
        internal const string _AskLimit = "Are you sure to Place Limit order?";
        internal const string _AskStop = "Are you sure to Place Stop order?";
        internal const string _AskLimits = "Are you sure to Delete all Limit orders?";
        internal const string _AskStops = "Are you sure to Delete all Stop orders?";
        internal const string _AskSymb = "Are you sure to Delete all Pending orders by current Symbol?";
        internal const string _AskAll = "Are you sure to Delete all Pending orders?";
        internal const string _ErrIfNoMetaTickCome = "Meta feed is not ready for trading";
    }
}
