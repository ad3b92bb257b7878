/*
 * HistoryContext carries an optional availability date range and an optional last tick id, either
 * given directly or taken from a MarketHistoryReport. PeriodQueryResult pairs such a context with
 * the chunks for one ChunkPeriod. It checks that the chunks form a complete, ordered run for that
 * period.
 */
using System;
using System.Collections.Generic;
using ZalraVo.BusinessObjects;
using ZalraVo.Server.QuoteHistory.Store;
using ZalraVo.Common;

namespace ZalraVo.Server.QuoteHistory.Engine
{
    public class HistoryContext
    {
        private readonly RangeLimits<DateTime>? availabilityLimits;
        private readonly FeedTickId? lastTickId;

        public HistoryContext(RangeLimits<DateTime>? availabilityLimits, FeedTickId? lastTickId)
        {
            this.availabilityLimits = availabilityLimits;
            this.lastTickId = lastTickId;
        }

        public HistoryContext(MarketHistoryReport historyReport)
        {
            // Unlike the other constructor, this one always produces non-null limits, taken from
            // the report's AvailableFrom and AvailableTo.
            availabilityLimits = new RangeLimits<DateTime>(historyReport.AvailableFrom, historyReport.AvailableTo);
            lastTickId = historyReport.LastTickId;
        }

        public RangeLimits<DateTime>? AvailabilityLimits { get { return availabilityLimits; } }
        public FeedTickId? LastTickId { get { return lastTickId; } }
    }

    public class PeriodQueryResult<T>
        where T : IChunk
    {
        private readonly HistoryContext context;
        private readonly IList<T> chunks;
        private readonly ChunkPeriod period;

        public PeriodQueryResult(HistoryContext context, ChunkPeriod period, IList<T> chunks)
        {
            this.context = context;
            // Chunk i must have PartNumber i and belong to the given period. For example, parts 0,
            // 1, 3 fail at index 2. An empty list passes, and no field is set when the check
            // throws.
            for (int i = 0; i < chunks.Count; i++)
            {
                var id = chunks[i].Id;
                if (id.PartNumber != i || id.Period != period)
                    throw new ArgumentException("Unexpected chunk id: " + id);
            }

            this.period = period;
            this.chunks = chunks;
        }

        public HistoryContext Context { get { return context; } }
        public ChunkPeriod Period { get { return period; } }
        public IList<T> Chunks { get { return chunks; } }
    }
}
