/*
 * WCF service contract for file-level history downloads. Ticks, optionally with Level2, and bars
 * by periodicity and price type each have a meta-file query and a file query. Each file query
 * takes an end time named to.
 */
using System;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;

namespace ZalraVo.Server.QuoteHistory.Engine
{
    using System.ServiceModel;

    [ServiceContract]
    public interface IFileHistorySource
    {
        [OperationContract]
        MarketHistoryMetaFileReport QueryTickHistoryMetaFile(string symbol, bool includeLevel2);

        [OperationContract]
        MarketHistoryFileReport QueryTickHistoryFile(DateTime to, string symbol, bool includeLevel2);

        [OperationContract]
        MarketHistoryMetaFileReport QueryBarHistoryMetaFile(string symbol, string periodicity, FxPriceType priceType);

        [OperationContract]
        MarketBarHistoryFileReport QueryBarHistoryFile(DateTime to, string symbol, string periodicity, FxPriceType priceType);

    }
}
