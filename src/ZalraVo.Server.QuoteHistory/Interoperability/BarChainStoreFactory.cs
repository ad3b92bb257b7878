/*
 * Builds the bar store for one symbol and bar periodicity from the shared history store, always
 * with the price type fixed at construction. The chunk store it gets is wrapped in a chain store
 * that formats bars with BarFormatter.
 */
using System.Collections.Generic;
using ZalraVo.Server.QuoteHistory.Serialization;
using ZalraVo.Server.QuoteHistory.Store;
using ZalraVo.Common.Business;
using ZalraVo.Common.Time;
using ZalraVo.BusinessObjects;
namespace ZalraVo.Server.QuoteHistory.Interoperability
{
    public class BarChainStoreFactory
    {
        private readonly IHistoryStore historyStore;
        private readonly FxPriceType priceType;

        public BarChainStoreFactory(IHistoryStore historyStore, FxPriceType priceType)
        {
            this.historyStore = historyStore;
            this.priceType = priceType;
        }

        public IChunkStore<ChainChunk<HistoryBar>> GetBarChainStore(
            string symbol,
            Periodicity barPeriodicity,
            TimeInterval historyStoreLevel)
        {
            var symbolStore = historyStore.CreateSymbolHistoryStore(symbol);
            var chunksStore = symbolStore.CreateBarStore(barPeriodicity, priceType, historyStoreLevel);
            // Each call creates a new symbol store and chain store, and nothing is cached between
            // calls.
            var chainStore = new ChainStore<HistoryBar, List<HistoryBar>>(chunksStore, BarFormatter.Instance, chunksStore.ChunkName, true);
            return chainStore;
        }
    }
}
