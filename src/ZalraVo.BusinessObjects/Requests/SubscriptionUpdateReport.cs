/*
 * Wraps a string-keyed dictionary of FeedTick values that is created empty in the constructor, so
 * readers can add to it without a null check while the property itself cannot be replaced from
 * outside.
 */
using System.Collections.Generic;
using ZalraVo.Common.Business;

namespace ZalraVo.BusinessObjects.Requests
{
    public class SubscriptionUpdateReport
    {
        public SubscriptionUpdateReport()
        {
            MarketSnapshot = new Dictionary<string, FeedTick>();
        }

        public Dictionary<string, FeedTick> MarketSnapshot { get; private set; }
    }
}
