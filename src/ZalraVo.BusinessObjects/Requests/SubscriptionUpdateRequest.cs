/*
 * Batches quote feed subscriptions to add and symbol names to drop into one request. Both lists
 * are created in the constructor and have private setters, so callers fill them instead of
 * replacing them.
 */
namespace ZalraVo.BusinessObjects.Requests
{
    using System.Collections.Generic;
    using System.Linq;

    public class SubscriptionUpdateRequest : Request
    {
        public SubscriptionUpdateRequest()
        {
            ToSubscribe = new List<QuoteFeedSubscription>();
            ToUnsubscribe = new List<string>();
        }

        public List<QuoteFeedSubscription> ToSubscribe { get; private set; }
        public List<string> ToUnsubscribe { get; private set; }

        /// <summary>
        /// Lists the subscriptions by their Symbol, not their alias, so a subscription whose Symbol
        /// is unset shows as null.
        /// </summary>
        public override string ToString()
        {
            return new Common.BriefToStringBuilder(this)
                .Append("ToSubscribe", ToSubscribe.Select(i => i.Symbol))
                .Append("ToUnsubscribe", ToUnsubscribe)
                .GetResult();
        }
    }
}
