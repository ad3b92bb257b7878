/*
 * Source of bars by symbol and periodicity. It lists its periodicities, reads all bars or those in
 * an inclusive time range, and writes bars with an overwrite flag; TickHistoryProvider implements
 * the reads and rejects writes.
 */
using System;
using System.Collections.Generic;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;

namespace ZalraVo.Server.QuoteHistory.Interoperability
{
    public interface IHistoryProvider
    {
        Periodicity[] GetPeriodicities();
        IEnumerable<HistoryBar> GetHistoryBars(string symbol, Periodicity periodicity);
        IEnumerable<HistoryBar> GetHistoryBars(string symbol, Periodicity periodicity, DateTime fromInclusive, DateTime toInclusive);
        void UpdateHistoryBars(string symbol, Periodicity periodicity, IEnumerable<HistoryBar> historyBars, bool overwriteExisting);
    }
}
