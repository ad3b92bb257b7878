/*
 * Lazily opens and caches one tick chain store per symbol, together with the symbol history store
 * it came from, and disposes every cached pair when the container is disposed. Callers use
 * GetTickChainStore as often as needed. The first request for a symbol opens its symbol store, a
 * day-interval tick store and a formatter. Later requests return the cached chain store.
 */
namespace ZalraVo.Server.QuoteHistory.Interoperability
{
    using System;
    using System.Collections.Generic;
    using ZalraVo.BusinessObjects;
    using ZalraVo.Common.Time;
    using ZalraVo.Server.QuoteHistory.Serialization;
    using ZalraVo.Server.QuoteHistory.Store;

    internal class TickChainStoreDisposeContainer : IDisposable
    {
        private readonly bool includeLevel2;

        /// <summary>
        /// Keyed by symbol. The key half of each pair keeps the symbol history store so that
        /// Dispose can release it.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<ISymbolHistoryStore, ChainStore<TickValue, TickValueList>>> cachedChainStores;

        private readonly IHistoryStore historyStore;

        public TickChainStoreDisposeContainer(IHistoryStore historyStore, bool includeLevel2)
        {
            this.historyStore = historyStore;
            this.includeLevel2 = includeLevel2;
            this.cachedChainStores = new Dictionary<string, KeyValuePair<ISymbolHistoryStore, ChainStore<TickValue, TickValueList>>>();
        }

        public ChainStore<TickValue, TickValueList> GetTickChainStore(string symbol)
        {
            KeyValuePair<ISymbolHistoryStore, ChainStore<TickValue, TickValueList>> pair;
            if (!this.cachedChainStores.TryGetValue(symbol, out pair))
            {
                var symbolHistoryStore = this.historyStore.CreateSymbolHistoryStore(symbol);
                var tickStore = symbolHistoryStore.CreateTickStore(this.includeLevel2, TimeInterval.Day);
                // The level-2 flag selects the formatter, so it matches the tick store opened with
                // the same flag.
                IFormatter<TickValue> tickFormatter = this.includeLevel2 ? (IFormatter<TickValue>)FeedTickLevel2Formatter.Instance : FeedTickFormatter.Instance;

                var ticksSet = new ChainStore<TickValue, TickValueList>(tickStore, tickFormatter, tickStore.ChunkName, true);
                pair = new KeyValuePair<ISymbolHistoryStore, ChainStore<TickValue, TickValueList>>(symbolHistoryStore, ticksSet);

                this.cachedChainStores.Add(symbol, pair);
            }

            return pair.Value;
        }

        public void Dispose()
        {
            foreach (var pair in this.cachedChainStores)
            {
                var tickStore = pair.Value;
                // Each chain store is disposed before the symbol history store it was built from.
                tickStore.Value.Dispose();
                pair.Value.Key.Dispose();
            }
        }
    }
}
