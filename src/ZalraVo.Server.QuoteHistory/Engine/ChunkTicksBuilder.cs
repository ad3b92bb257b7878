/*
 * Collects ticks for a single chunk in time order until a tick falls outside the chunk period or
 * maxCount ticks are held. After that the builder keeps returning that result and accepts nothing
 * more. Append validates and stores each tick, incrementing a version that invalidates the cached
 * snapshot. GetSnapshot builds a ChainChunk over the stored ticks and reuses it until the next
 * accepted tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraVo.BusinessObjects;
using ZalraVo.Server.QuoteHistory.Store;
using ZalraVo.Common.Collections;

namespace ZalraVo.Server.QuoteHistory.Engine
{
    public class ChunkTicksBuilder : IChainChunkBuilder<TickValue>
    {
        private readonly ChunkId chunkId;
        private readonly int maxCount;
        private readonly TickValueList quotes;

        private uint version;

        private ChainChunk<TickValue> lastSnapshot;
        private uint lastSnapshotVersion;

        private AppendResult lastAppendResult;

        /// <summary>
        /// Wraps the single tick in an array and delegates, so the same checks apply.
        /// </summary>
        public ChunkTicksBuilder(ChunkId chunkId, int maxCount, TickValue firstTick)
            :this(chunkId, maxCount, new TickValue[]{ firstTick })
        {
        }

        public ChunkTicksBuilder(ChunkId chunkId, int maxCount, IList<TickValue> ticks)
        {
            if (maxCount < 1)
            {
                throw new ArgumentOutOfRangeException("maxCount");
            }

            if (ticks.Count < 1)
            {
                throw new ArgumentException("At least one quote should be provided.", "ticks");
            }

            this.chunkId = chunkId;
            this.maxCount = maxCount;

            this.quotes = new TickValueList();
            // Ticks are copied one by one, so later changes to the caller's list do not reach this
            // chunk.
            for (int i = 0, iCount = ticks.Count; i < iCount; i++)
            {
                quotes.Add(ticks[i]);
            }

            this.version = 1;
            this.lastAppendResult = AppendResult.Success;
        }

        public ChunkId ChunkId
        {
            get { return chunkId; }
        }

        public AppendResult ValidateAppend(DateTime quoteTime)
        {
            TickValue lastTick = quotes.Last();
            // Equal times are allowed, so several ticks may share a timestamp; only going back in
            // time throws.
            if (quoteTime < lastTick.Time)
            {
                throw new ArgumentException("New quote time " + quoteTime.ToString("yyyy.MM.dd HH:mm:ss.fff")
                    + " is lesser than previous quote time " + lastTick.Time.ToString("yyyy.MM.dd HH:mm:ss.fff")
                    + ".", "quoteTime");
            }

            if (lastAppendResult == AppendResult.Success)
            {
                if (!chunkId.Period.Contains(quoteTime))
                {
                    return AppendResult.NewPeriod;
                }

                // With maxCount 3 and three ticks stored, a fourth in-period tick gets NewPart and
                // is not added.
                if (quotes.Count >= maxCount)
                {
                    return AppendResult.NewPart;
                }
            }

            return lastAppendResult;
        }

        /// <summary>
        /// Ticks have no open item to leave out, so only the full snapshot exists, and asking
        /// without the last item throws.
        /// </summary>
        public ChainChunk<TickValue> GetSnapshot(bool includeLast)
        {
            if (!includeLast)
            {
                throw new NotSupportedException();
            }

            return GetSnapshot();
        }

        public AppendResult Append(TickValue tick)
        {
            AppendResult appendResult;
            try
            {
                appendResult = ValidateAppend(tick.Time);
            }
            catch (ArgumentException ex)
            {
                // Rethrown with the whole tick in the message, keeping the time error as the inner
                // exception.
                throw new ArgumentException("Unexpected quote: " + tick, ex);
            }

            if (appendResult == AppendResult.Success)
            {
                this.quotes.Add(tick);
                this.version++;
                this.lastSnapshot = null;
            }
            else
            {
                this.lastAppendResult = appendResult;
            }

            // A refused tick leaves version unchanged, so a snapshot recorded at this version
            // survives.
            if (version != lastSnapshotVersion)
            {
                lastSnapshot = null;
            }

            return lastAppendResult;
        }

        public ChainChunk<TickValue> GetSnapshot()
        {
            if (lastSnapshot == null)
            {
                if (this.lastAppendResult == AppendResult.Success)
                {
                    // Bounded by the Count at this call while more ticks may still be appended.
                    RangeList<TickValue, TickValueList> cachedTicks = new RangeList<TickValue, TickValueList>(quotes, 0, quotes.Count);
                    this.lastSnapshot = new ChainChunk<TickValue>(chunkId, cachedTicks);
                }
                else
                {
                    // Once the chunk stops accepting ticks the list no longer grows, so the list
                    // itself is passed.
                    this.lastSnapshot = new ChainChunk<TickValue>(chunkId, quotes);
                }

                this.lastSnapshotVersion = this.version;
            }

            return this.lastSnapshot;
        }
    }
}
