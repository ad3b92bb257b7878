/*
 * Describes a subscription to the quote feed for one symbol alias. Book depth starts at 0 and
 * updates default to full snapshots. Symbol is filled in after construction.
 */
namespace ZalraVo.BusinessObjects
{
    public class QuoteFeedSubscription
    {
        public QuoteFeedSubscription(string alias)
        {
            SymbolAlias = alias;

            BookDepth = 0;
            UpdateType = MarketDataUpdateType.FullSnapshot;
        }

        public string SymbolAlias { get; private set; }
        public int BookDepth { get; set; }
        public string Symbol { get; set; }
        public MarketDataUpdateType UpdateType { get; set; }

        /// <summary>
        /// Shows Symbol, not SymbolAlias. Before Symbol is set, it prints "{Symbol=, Depth=0}".
        /// </summary>
        public override string ToString()
        {
            return "{Symbol=" + Symbol + ", Depth=" + BookDepth + "}";
        }
    }
}
