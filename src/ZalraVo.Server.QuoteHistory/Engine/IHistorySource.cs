/*
 * WCF service contract that adds item-level queries to the file queries of IFileHistorySource.
 * Tick and bar queries take an end time and a maximum item count. GetSupportedBarPeriodicities
 * maps each bar periodicity of a symbol to a TimeInterval.
 */
using System;
using System.Collections.Generic;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using ZalraVo.Common.Time;

namespace ZalraVo.Server.QuoteHistory.Engine
{
    using System.ServiceModel;

    [ServiceContract]
    public interface IHistorySource : IFileHistorySource
    {
        [OperationContract]
        MarketHistoryItemsReport<TickValue> QueryTickHistory(DateTime to, int maxTicks, string symbol, bool includeLevel2);

        [OperationContract]
        IDictionary<Periodicity, TimeInterval> GetSupportedBarPeriodicities(string symbol);

        [OperationContract]
        MarketHistoryItemsReport<HistoryBar> QueryBarHistory(DateTime to, int maxBars, string symbol, string periodicity, FxPriceType priceType);
    }
}
