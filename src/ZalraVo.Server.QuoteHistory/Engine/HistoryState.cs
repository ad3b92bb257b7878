/*
 * Holds one picture of a history series: the chain being built, chunks waiting to be flushed, the
 * first item and the id of the last tick applied. Every field is set in the constructor and never
 * reassigned, apart from one lazily built list. MemoryChains presents the flush queue followed by
 * the current chain as a single list. BarHistoryState also carries the chain of closed bars.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZalraVo.BusinessObjects;
using ZalraVo.Server.QuoteHistory.Store;
using ZalraVo.Server.QuoteHistory.Collections;
using ZalraVo.Common.Business;
using ZalraVo.Common.Collections;

namespace ZalraVo.Server.QuoteHistory.Engine
{
    public class HistoryState<T>
    {
        private readonly ChainChunk<T>[] flushQueue;
        private readonly T firstItem;
        private readonly FeedTickId? lastTickId;
        private readonly ChainChunk<T> currentChain;

        private ChainChunk<T>[] memoryChains;

        public HistoryState(
            ChainChunk<T> currentChain,
            IEnumerable<ChainChunk<T>> flushQueue,
            T firstItem,
            FeedTickId? lastTickId)
        {
            if (currentChain == null)
            {
                throw new ArgumentNullException("currentChain");
            }

            if (flushQueue == null)
            {
                throw new ArgumentNullException("flushQueue");
            }

            this.currentChain = currentChain;
            // ToArray copies the sequence, so later changes to the caller's collection do not
            // alter this state.
            this.flushQueue = flushQueue.ToArray();
            this.firstItem = firstItem;
            this.lastTickId = lastTickId;
        }

        public FeedTickId? LastTickId
        {
            get { return lastTickId; }
        }

        public ChainChunk<T> CurrentChain
        {
            get { return currentChain; }
        }

        public IList<ChainChunk<T>> FlushQueue
        {
            get { return flushQueue; }
        }

        /// <summary>
        /// Built on first access and cached. With two queued chunks it is a three-element array:
        /// the queue in order, then CurrentChain at index 2. With an empty queue it holds only
        /// CurrentChain.
        /// </summary>
        public IList<ChainChunk<T>> MemoryChains
        {
            get
            {
                if (memoryChains == null)
                {
                    memoryChains = new ChainChunk<T>[flushQueue.Length + 1];
                    Array.Copy(flushQueue, memoryChains, flushQueue.Length);
                    memoryChains[flushQueue.Length] = CurrentChain;
                }

                return memoryChains;
            }
        }

        public T FirstItem
        {
            get { return firstItem; }
        }
    }

    public class BarHistoryState : HistoryState<HistoryBar>
    {
        /// <summary>
        /// Chain holding only the closed bars, kept next to CurrentChain, which may also include
        /// the open bar.
        /// </summary>
        private readonly ChainChunk<HistoryBar> closedBarChain;

        public BarHistoryState(
            ChainChunk<HistoryBar> currentChain,
            ChainChunk<HistoryBar> currentClosedBarChain,
            IEnumerable<ChainChunk<HistoryBar>> flushQueue,
            HistoryBar firstItem,
            FeedTickId? lastTickId)
            : base(currentChain, flushQueue, firstItem, lastTickId)
        {
            this.closedBarChain = currentClosedBarChain;
        }

        public ChainChunk<HistoryBar> CurrentClosedBarChain
        {
            get { return closedBarChain; }
        }
    }
}
