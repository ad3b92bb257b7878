/*
 * Progress report delegate: completed and total counts, plus completed span.
 */
using System;

namespace ZalraVo.Server.QuoteHistory.Engine
{
    public delegate void HistorySyncProgressCallback(
        Int32 completed,
        Int32 total,
        DateTime completedStart,
        TimeSpan completedLength);
}
