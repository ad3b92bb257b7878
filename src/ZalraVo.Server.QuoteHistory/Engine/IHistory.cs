/*
 * Service contract adding single FeedTick appends to IHistorySource queries.
 */
using ZalraVo.Common.Business;

namespace ZalraVo.Server.QuoteHistory.Engine
{
    using System.ServiceModel;


    [ServiceContract]
    public interface IHistory : IHistorySource
    {
        void Append(FeedTick tick);
    }
}
