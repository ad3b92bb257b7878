/*
 * Collects quotes into bars of one periodicity for a single chunk. While quotes fall into the last
 * bar's period, that bar is updated; otherwise a new bar is opened. ValidateAppend decides whether
 * a quote fits, and Append applies it. Once a quote belongs outside the chunk period, or would
 * need a bar past maxCount, that result is recorded and the builder stops taking data. Two version
 * counters, one for all bars and one for closed bars, let GetSnapshot reuse cached ChainChunk
 * objects until an Append changes what they would hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraVo.BusinessObjects;
using ZalraVo.Server.QuoteHistory.Store;
using ZalraVo.Server.QuoteHistory.Collections;
using ZalraVo.Common.Business;
using ZalraVo.Common.Collections;

namespace ZalraVo.Server.QuoteHistory.Engine
{
    public class ChunkBarsBuilder : IChainChunkBuilder<HistoryBar>
    {
        private readonly ChunkId chunkId;
        private readonly int maxCount;
        private readonly Periodicity barPeriodicity;
        private readonly FxPriceType priceType;
        private readonly List<HistoryBar> bars;

        /// <summary>
        /// Incremented on every successful Append and compared with lastFullSnapshotVersion to
        /// decide whether the cached full snapshot must be dropped.
        /// </summary>
        private uint fullVersion;
        /// <summary>
        /// Version at which the set of closed bars last changed. It is set just before a new bar
        /// opens or when the chunk stops accepting quotes, so updating the open bar leaves it
        /// untouched.
        /// </summary>
        private uint closedVersion;

        private ChainChunk<HistoryBar> lastFullSnapshot;
        private uint lastFullSnapshotVersion;

        private ChainChunk<HistoryBar> lastClosedSnapshot;
        private uint lastClosedSnapshotVersion;

        /// <summary>
        /// Success while the chunk accepts quotes; any other value is sticky and is returned by
        /// every later ValidateAppend and Append.
        /// </summary>
        private AppendResult lastAppendResult;

        public ChunkBarsBuilder(ChunkId chunkId, int maxCount, Periodicity barPeriodicity, FxPriceType priceType, IList<HistoryBar> bars)
        {
            if (maxCount < 1)
            {
                throw new ArgumentOutOfRangeException("maxCount");
            }

            // The open bar is always bars.Last(), so an empty chunk is rejected up front.
            if (bars.Count < 1)
            {
                throw new ArgumentException("At least one bar should be provided.", "bars");
            }

            this.chunkId = chunkId;
            this.maxCount = maxCount;
            this.barPeriodicity = barPeriodicity;
            this.priceType = priceType;
            // Copied so later changes to the caller's list do not reach this chunk.
            this.bars = new List<HistoryBar>(bars);

            this.fullVersion = 1;
            this.lastAppendResult = AppendResult.Success;
        }

        public ChunkId ChunkId
        {
            get { return chunkId; }
        }

        /// <summary>
        /// With one-minute bars and the last bar at 10:05, a quote at 10:05:40 maps to 10:05 and
        /// updates that bar. A quote at 10:06:10 maps to 10:06 and gets Success only if 10:06 is
        /// inside the chunk period and fewer than maxCount bars exist.
        /// </summary>
        public AppendResult ValidateAppend(DateTime quoteTime)
        {
            HistoryBar lastBar = bars.Last();
            DateTime lastTime = lastBar.Time;
            // Only quotes before the open bar's start throw; a later quote in the same period is
            // accepted.
            if (quoteTime < lastTime)
            {
                throw new ArgumentException("Quote time is lesser than last bar time.", "quoteTime");
            }

            if (lastAppendResult == AppendResult.Success)
            {
                DateTime periodStartTime = barPeriodicity.GetPeriodStartTime(quoteTime);
                if (lastTime == periodStartTime)
                {
                    return AppendResult.Success;
                }

                if (!chunkId.Period.Contains(periodStartTime))
                {
                    return AppendResult.NewPeriod;
                }

                // Reached only when a new bar would be needed, so a full chunk still accepts
                // quotes that update its last bar.
                if (bars.Count >= maxCount)
                {
                    return AppendResult.NewPart;
                }

                return AppendResult.Success;
            }
            else
            {
                return lastAppendResult;
            }
        }

        public AppendResult Append(DateTime quoteTime, decimal quotePrice)
        {
            AppendResult appendResult = ValidateAppend(quoteTime);

            if (appendResult == AppendResult.Success)
            {
                HistoryBar lastBar = bars.Last();
                DateTime lastTime = lastBar.Time;
                DateTime currentPeriodStartTime = barPeriodicity.GetPeriodStartTime(quoteTime);

                if (lastTime == currentPeriodStartTime)
                {
                    // The result of AddPrice replaces the last element, so the bar count does not
                    // change.
                    bars[bars.Count - 1] = lastBar.AddPrice(quotePrice);
                }
                else
                {
                    bars.Add(new HistoryBar(currentPeriodStartTime, quotePrice));
                    // Taken before the increment below: with fullVersion 3, opening a bar sets
                    // closedVersion to 3 and fullVersion to 4.
                    closedVersion = fullVersion;
                }

                fullVersion++;
            }
            else
            {
                // On refusal the open bar counts as closed, and the stored result makes every
                // later call return it.
                this.closedVersion = fullVersion;
                this.lastAppendResult = appendResult;
            }

            // A successful append always changes fullVersion, so a cached full snapshot is
            // dropped. A refused append keeps it if it was recorded at the current version.
            if (fullVersion != lastFullSnapshotVersion)
            {
                lastFullSnapshot = null;
            }

            if (closedVersion != lastClosedSnapshotVersion)
            {
                lastClosedSnapshot = null;
            }

            return lastAppendResult;
        }

        public AppendResult Append(TickValue tick)
        {
            DateTime time = tick.Time;
            // Any price type other than Bid takes the best ask.
            decimal price = priceType == FxPriceType.Bid ? tick.BestBid.Price : tick.BestAsk.Price;
            return Append(time, price);
        }

        public ChainChunk<HistoryBar> GetSnapshot()
        {
            if (this.lastFullSnapshot == null)
            {
                IList<HistoryBar> closedBars = new RangeList<HistoryBar, List<HistoryBar>>(bars, 0, bars.Count - 1);
                // The open bar is put in its own array, so replacing bars[Count - 1] in a later
                // Append does not change this snapshot's last element.
                IList<HistoryBar> cachedBars = new ConcatListAdapter<HistoryBar>(closedBars, new HistoryBar[] { bars.Last() });
                this.lastFullSnapshot = new ChainChunk<HistoryBar>(chunkId, cachedBars);
            }

            return this.lastFullSnapshot;
        }

        public ChainChunk<HistoryBar> GetSnapshot(bool includeOpenedBar)
        {
            // A finished chunk's bar list no longer changes, so one snapshot over the list itself
            // serves both requests. Its last bar counts as closed, and both versions are marked
            // current.
            if (lastAppendResult != AppendResult.Success)
            {
                if (lastFullSnapshot == null)
                {
                    lastFullSnapshot = new ChainChunk<HistoryBar>(chunkId, bars);
                }

                lastFullSnapshotVersion = fullVersion;
                lastClosedSnapshotVersion = fullVersion;

                return lastFullSnapshot;
            }

            if (includeOpenedBar)
            {
                if (lastFullSnapshot == null)
                {
                    int lastClosedBarIndex = bars.Count - 1;
                    RangeList<HistoryBar, List<HistoryBar>> closedBars = new RangeList<HistoryBar, List<HistoryBar>>(bars, 0, lastClosedBarIndex);
                    ConcatListAdapter<HistoryBar> barsWithOpened = new ConcatListAdapter<HistoryBar>(closedBars, new HistoryBar[] { bars[lastClosedBarIndex] });
                    this.lastFullSnapshot = new ChainChunk<HistoryBar>(chunkId, barsWithOpened);

                    lastFullSnapshotVersion = fullVersion;
                }

                return lastFullSnapshot;
            }
            else
            {
                if (this.lastClosedSnapshot == null)
                {
                    // Covers the first Count - 1 bars, leaving out the open last bar.
                    RangeList<HistoryBar, List<HistoryBar>> closedBars = new RangeList<HistoryBar, List<HistoryBar>>(bars, 0, bars.Count - 1);
                    this.lastClosedSnapshot = new ChainChunk<HistoryBar>(chunkId, closedBars);

                    lastClosedSnapshotVersion = closedVersion;
                }

                return this.lastClosedSnapshot;
            }
        }
    }
}
