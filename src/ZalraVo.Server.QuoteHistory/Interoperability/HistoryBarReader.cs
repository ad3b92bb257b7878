using System;
using System.Collections.Generic;
using System.Linq;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using ZalraVo.Server.QuoteHistory.Store;

namespace ZalraVo.Server.QuoteHistory.Interoperability
{
    /// <summary>
    /// Reads the stored bars of one periodicity that fall into a period of a coarser one.
    /// </summary>
    public partial class HistoryBarReader
    {
        private readonly IChunkStore<ChainChunk<HistoryBar>> barsStore;
        private readonly Periodicity storedPeriodicity;

        public HistoryBarReader(IChunkStore<ChainChunk<HistoryBar>> barsStore, Periodicity storedPeriodicity)
        {
            this.barsStore = barsStore;
            this.storedPeriodicity = storedPeriodicity;
        }

        /// <summary>
        /// The stored bars from barTime up to one period of periodicity later, exclusive.
        /// </summary>
        public IEnumerable<HistoryBar> GetHistoryBars(DateTime barTime, Periodicity periodicity)
        {
            var end = barTime + periodicity;
            return barsStore.Enumerate(storedPeriodicity, true, barTime, time => time < end).ToArray();
        }
    }

    public partial class PeriodicityImporter
    {
        /// <summary>
        /// A reader of the bars this importer stores, for the importers deduced from it.
        /// </summary>
        public HistoryBarReader CreateHistoryBarReader()
        {
            return new HistoryBarReader(barsStore, periodicity);
        }
    }
}
