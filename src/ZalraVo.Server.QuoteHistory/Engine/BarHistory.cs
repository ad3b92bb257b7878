/*
 * Keeps the bar history of one symbol, periodicity and price type: it turns ticks into bars, hands
 * out stored bar files up to a query time, and merges bars from a sync source with locally built
 * bars. MergeWithCurrentPeriod joins the two bar lists and may return a SecondPassSync. That
 * object subscribes to appended ticks, so a tick-fed builder keeps the merged bars current until
 * its execute runs SecondPassSync. SecondPassSync fetches the uncertain range again and passes
 * SecondPassGetChains to ProcessSyncPeriod. The secondPassSyncInProgress flag is shared between
 * these steps so that no second pass is scheduled while one is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using ZalraVo.Server.Monitoring;
using ZalraVo.Server.QuoteHistory.Caching;
using ZalraVo.Server.QuoteHistory.Collections;
using ZalraVo.Server.QuoteHistory.Serialization;
using ZalraVo.Server.QuoteHistory.Store;

namespace ZalraVo.Server.QuoteHistory.Engine
{
    public class BarHistory : ItemHistory<HistoryBar, BarHistoryState, List<HistoryBar>>
    {
        /// <summary>
        /// Picks which price of each tick feeds the bars, and names the series in every sync-source
        /// query.
        /// </summary>
        private readonly FxPriceType priceType;

        /// <summary>
        /// Set only inside SecondPassSync's try block, and checked by MergeWithCurrentPeriod before
        /// it builds a new second pass.
        /// </summary>
        private bool secondPassSyncInProgress;

        /// <summary>
        /// Bars of one periodicity and price type, written with BarFormatter; each chunk part holds
        /// at most maxCountPerChunk bars.
        /// </summary>
        public BarHistory(string symbol, Periodicity periodicity, FxPriceType priceType, IFileChunkStore fileChunkStore, FeedTickId? lastTickId, int maxCountPerChunk, ICache cache, bool cacheFiles, Func<ITransaction> transactionFactory, ReaderWriterLockSlim appendLock, ReaderWriterLockSlim flushLock, IMonitoringService monitoringService)
            : base(symbol, periodicity, fileChunkStore, BarFormatter.Instance, lastTickId, cache, cacheFiles, transactionFactory, (id, items) => new ChunkBarsBuilder(id, maxCountPerChunk, periodicity, priceType, items), appendLock, flushLock, monitoringService)
        {
            this.priceType = priceType;
        }

        public static string CreateFileNameWithoutExtension(Periodicity periodicity, FxPriceType priceType)
        {
            // The enum member name is lower-cased, so the name is the periodicity text, a space,
            // then that lower-case name.
            return periodicity + " " + priceType.ToString("g").ToLowerInvariant();
        }

        public MarketBarHistoryFileReport QueryHistoryFile(BarHistoryState state, DateTime to)
        {
            if (state == null)
                throw new HistoryNotFoundException();

            // The query time is aligned to the bar periodicity first, so that it is compared with
            // period starts in whole bars.
            to = to.AlignQueryTime(Periodicity, false);
            var report = new MarketBarHistoryFileReport();

            var currentChain = state.CurrentClosedBarChain;
            var period = currentChain.Id.Period;
            // This bar comes from the chain that includes the still-open bar; Last throws if that
            // chain is empty.
            var lastBar = state.CurrentChain.Items.Last();

            // Queries that reach the current period get files built from the store plus any chains
            // not yet flushed; older periods go to the three-argument overload with an empty
            // report.
            if (period.StartsAt <= to)
            {
                IEnumerable<FileChunk> fileChunks;

                if (currentChain.Items.Count > 0)
                {
                    // The closed chain has bars, so it is serialized after the flush queue and its
                    // own id is included in the range (<=).
                    var pendingChains = state.FlushQueue.Concat(new[] { currentChain });
                    fileChunks = new AppendedChunkSource<FileChunk>(FileChunkStore, pendingChains.Select(x => x.Serialize(Serializer, cacheResult: true, threadSafe: true)))
                        .Enumerate(true, period, chunkId => chunkId <= currentChain.Id);
                }
                else
                {
                    var sourceStore = state.FlushQueue.Any()
                        ? (IChunkSource<FileChunk>)new AppendedChunkSource<FileChunk>(FileChunkStore, state.FlushQueue.Select(x => x.Serialize(Serializer, cacheResult: true, threadSafe: true)))
                        : FileChunkStore;

                    // The closed chain is empty here, so the range stops before its id (<) and
                    // only queued or stored chunks are listed.
                    fileChunks = sourceStore.Enumerate(true, period, chunkId => chunkId < currentChain.Id);
                }

                report = new MarketBarHistoryFileReport
                {
                    Files = fileChunks.Select(x => new MarketHistoryFile { FileBytes = x.Content, FileHash = x.Hash.ToString() }).ToArray(),

                    LastBar = lastBar,
                    To = period.EndsAt,
                    From = period.StartsAt,
                    AvailableFrom = state.FirstItem.Time,
                    AvailableTo = lastBar.Time,
                    LastTickId = state.LastTickId
                };
            }
            else
            {
                QueryHistoryFile(state, to, report);
            }

            return report;
        }

        protected override IList<ChainChunk<HistoryBar>> MergeWithCurrentPeriod(PeriodQueryResult<ChainChunk<HistoryBar>> syncChainsQueryResult, List<ChainChunk<HistoryBar>> localChains, IHistorySource syncSource, out SecondPassSync secondPass)
        {
            var syncPeriod = syncChainsQueryResult.Period;
            var syncChains = syncChainsQueryResult.Chunks;
            // Capacity is 1.3 times the synced count, to leave room for the local bars that are
            // appended below.
            var syncChainItems = syncChains.Sum(x => x.Items.Count);
            var syncBars = new List<HistoryBar>((int)(syncChainItems * 1.3));

            syncChains.ForEach(chain => syncBars.AddRange(chain.Items));

            // Requires at least one synced bar; Last throws on an empty list.
            var lastSyncBar = syncBars.Last();

            var currentBarsCount = localChains.Sum(chain => chain.Items.Count);
            var currentBars = new List<HistoryBar>(currentBarsCount);

            localChains.ForEach(chain => currentBars.AddRange(chain.Items));

            // Read only where there are local bars.
            var lastCurrentBar = currentBars.LastOrDefault();

            // Looks for a local bar at the time of the last synced bar; a negative result is the
            // complement of the insertion point, which is undone further down.
            var syncBarIdx = currentBars.BinarySearch(lastSyncBar.Time, x => x.Time);

            var startAppendId = StartAppendId;

            RangeLimits<DateTime> secondPassSyncInterval = default(RangeLimits<DateTime>);

            if (syncBarIdx >= 0)
            {
                var syncBar2 = currentBars[syncBarIdx];

                if (startAppendId != null)
                {
                    // Appending here started at or before this bar's start, so the local bar is
                    // complete and replaces the synced one.
                    if (startAppendId <= new FeedTickId(syncBar2.Time))
                    {
                        syncBars[syncBars.Count - 1] = syncBar2;
                        StartAppendId = new FeedTickId(Periodicity.GetPeriodStartTime(syncPeriod.StartsAt));
                    }
                    else
                    {
                        // The local bar may lack early ticks. It can be kept as it is only when it
                        // is the last local bar and the source's last tick id matches ours;
                        // otherwise the range is re-checked in a second pass.
                        bool lastTickIdEqualsImportedLeastTickId = syncBarIdx == currentBars.Count - 1
                                                                   && syncChainsQueryResult.Context.LastTickId == LastTickId;

                        if (lastTickIdEqualsImportedLeastTickId)
                        {
                            // since we imported all changes since 'lastTickId'
                            StartAppendId = new FeedTickId(Periodicity.GetPeriodStartTime(syncPeriod.StartsAt));
                        }
                        else
                        {
                            syncBars[syncBars.Count - 1] = syncBar2;
                            secondPassSyncInterval = new RangeLimits<DateTime>(syncBar2.Time, lastCurrentBar.Time);
                        }
                    }
                }
                
                // Local bars newer than the matched bar are appended after the synced bars.
                for (int i = syncBarIdx + 1; i < currentBars.Count; i++)
                {
                    syncBars.Add(currentBars[i]);
                }
            }
            else
            {
                // No local bar has that time; the complement gives the index of the first local
                // bar later than the last synced bar.
                syncBarIdx = ~syncBarIdx;
                if (syncBarIdx < currentBars.Count)
                {
                    if (startAppendId != null)
                    {
                        // Local bars continue past the synced data, so the range from the last
                        // synced bar to the last local bar is re-checked. StartAppendId is only
                        // moved forward, to the first such local bar.
                        secondPassSyncInterval = new RangeLimits<DateTime>(lastSyncBar.Time, lastCurrentBar.Time);

                        if (startAppendId < new FeedTickId(currentBars[syncBarIdx].Time))
                        {
                            StartAppendId = new FeedTickId(currentBars[syncBarIdx].Time);
                        }
                    }

                    for (int i = syncBarIdx; i < currentBars.Count; i++)
                    {
                        syncBars.Add(currentBars[i]);
                    }
                }
                else
                {
                    // Every local bar is older than the last synced bar. Example: synced 10:00,
                    // 10:05, 10:10 and last local 10:05 give the result 10:00 plus the local
                    // 10:05.
                    if (startAppendId != null && currentBars.Count > 0)
                    {
                        // removing bars which lay in the past to fix missing ticks
                        int i = syncBars.Count - 1;
                        // This loop stops at a synced bar earlier than the last local bar, or when
                        // every synced bar is at or after that time.
                        while (i >= 0 && syncBars[i].Time >= lastCurrentBar.Time)
                        {
                            syncBars.RemoveAt(i);
                            i--;
                        }
                        
                        syncBars.Add(lastCurrentBar);
                    }
                }
            }

            if (!secondPassSyncInProgress && secondPassSyncInterval != default(RangeLimits<DateTime>))
            {
                // The buffer starts with the current LastTickId, so LastTickId must have a value
                // here; later entries are ids of ticks that fall in the last local bar's period.
                var tickIdBuffer = new List<FeedTickId>() { LastTickId.Value };

                // With an unlimited max count, the builder keeps every merged bar in a single
                // chunk of the sync period.
                var builder = new ChunkBarsBuilder(new ChunkId(syncPeriod, 0), maxCount: int.MaxValue, barPeriodicity: Periodicity, priceType: priceType, bars: syncBars);
                // Until the second pass runs, each appended tick updates the builder's bars. The
                // subscription is released through the dispose action of the returned
                // SecondPassSync.
                var subscription = OnTickAppended.Subscribe(tick =>
                {
                    if (Periodicity.GetPeriodStartTime(tick.Id.Time) == lastCurrentBar.Time)
                        tickIdBuffer.Add(tick.Id);

                    builder.Append(tick);
                });

                secondPass = new SecondPassSync(
                    execute: () => SecondPassSync(syncPeriod, secondPassSyncInterval, tickIdBuffer, builder, syncSource),
                    dispose: subscription.Dispose);
            }
            else
            {
                secondPass = null;
            }

            // Chunks hold up to SymbolHistory.MaxCountPerChunk bars each; Convert.ToByte throws
            // OverflowException once the chunk index goes past 255.
            return syncBars
                .Buffer(SymbolHistory.MaxCountPerChunk)
                .Select((bars, index) => new ChainChunk<HistoryBar>(new ChunkId(syncPeriod, Convert.ToByte(index)), bars))
                .ToArray();
        }

        private void SecondPassSync(ChunkPeriod syncPeriod, RangeLimits<DateTime> barRange, List<FeedTickId> tickIdBuffer, ChunkBarsBuilder builder, IHistorySource syncSource)
        {
            try
            {
                secondPassSyncInProgress = true;

                var itemCount = CountBarsInRange(barRange);
                // Asks for as many bars as CountBarsInRange counts over the range, starting at its
                // start, with the count passed as a negative number.
                var barReport = syncSource.QueryBarHistory(barRange.Start, -itemCount, Symbol, Periodicity.ToString(), priceType);

                // The source's chains are replaced by SecondPassGetChains, which merges the
                // refetched bars into the builder's tick-fed bars.
                ProcessSyncPeriod(syncPeriod, syncSource, delegate(out Crc32Hash hash)
                {
                    return SecondPassGetChains(syncPeriod, builder, tickIdBuffer, barReport, barRange, out hash);
                });
            }
            finally
            {
                // Cleared in finally, so a failed query does not block second passes in later
                // merges.
                secondPassSyncInProgress = false;
            }
        }

        public override BarHistoryState GetState()
        {
            var builder = CurrentChainBuilder;
            // Returns null until a chain builder exists.
            if (builder == null)
                return null;

            // Two snapshots are taken: one with the open last bar and one with closed bars only.
            var current = builder.GetSnapshot(includeLast: true);
            var part = builder.GetSnapshot(includeLast: false);
            var flushQueue = FlushQueue.Values;

            return new BarHistoryState(current, part, flushQueue, FirstItem, LastTickId);
        }

        protected override HistoryBar CreateItem(TickValue tick)
        {
            // The bar time is the start of the period that contains the tick, taken from the best
            // level-2 price of this price type.
            var time = Periodicity.GetPeriodStartTime(tick.Time);
            var value = tick.GetBestLevel2Value(priceType).Price;

            return new HistoryBar(time, value);
        }

        protected override MarketHistoryMetaFileReport LoadSyncMetadata(IFileHistorySource syncSource)
        {
            return syncSource.QueryBarHistoryMetaFile(Symbol, Periodicity.ToString(), priceType);
        }

        protected override PeriodQueryResult<ChainChunk<HistoryBar>> LoadPeriodChains(IFileHistorySource syncSource, ChunkPeriod period, out Crc32Hash lastSourceChunkHash)
        {
            lastSourceChunkHash = default(Crc32Hash);
            var fileSource = syncSource;

            var to = period.StartsAt.AlignQueryTime(Periodicity, true);
            var report = fileSource.QueryBarHistoryFile(to, Symbol, Periodicity.ToString(), priceType);

            var context = new HistoryContext(report);
            // If the source's file period does not start where the requested period starts, the
            // context is returned with no chunks.
            if (period.StartsAt != report.From)
                return new PeriodQueryResult<ChainChunk<HistoryBar>>(context, period, new ChainChunk<HistoryBar>[0]);

            var items = new List<List<HistoryBar>>();
            var hash = new Crc32Hash();
            var fileCount = report.Files.Length;

            for (int i = 0; i < fileCount; i++)
            {
                // The hash is overwritten for each file, so it ends up as the hash of the last
                // file, or the default when there are no files.
                var fileItems = Serializer.Deserialize(report.Files[i].FileBytes, out hash);
                items.Add(fileItems);
            }

            // An open last bar is added to the last chunk if there is room, or else starts a new
            // chunk. The last chunk then no longer matches a file, so the hash stays default.
            if (report.LastBar != null)
            {
                var bar = report.LastBar.Value;
                var lastChunkIdx = items.Count - 1;

                if (lastChunkIdx >= 0 && items[lastChunkIdx].Count < SymbolHistory.MaxCountPerChunk)
                {
                    items[lastChunkIdx].Add(bar);
                }
                else
                {
                    items.Add(new List<HistoryBar>(1) { bar });
                }
            }
            else
            {
                lastSourceChunkHash = hash;
            }

            var result = items
                .Select((chunkItems1, chunkIdx) => new ChainChunk<HistoryBar>(new ChunkId(period, Convert.ToByte(chunkIdx)), chunkItems1))
                .ToArray();

            return new PeriodQueryResult<ChainChunk<HistoryBar>>(context, period, result);
        }

        private PeriodQueryResult<ChainChunk<HistoryBar>> SecondPassGetChains(ChunkPeriod syncPeriod, ChunkBarsBuilder builder, List<FeedTickId> tickIdBuffer,
            MarketHistoryItemsReport<HistoryBar> barReport, RangeLimits<DateTime> barRange, out Crc32Hash lastChunkHash)
        {
            lastChunkHash = default(Crc32Hash);
            // Includes the open bar, because the builder has taken in live ticks since the merge.
            var memBars = builder.GetSnapshot(includeOpenedBar: true).Items.ToList();
            // Only refetched bars up to the end of the range are used; Last below needs at least
            // one of them.
            var fileBars = barReport.Items.TakeWhile(bar => bar.Time <= barRange.End).ToArray();

            // Patch last imported bar since it contains incomplete volume.
            var importedBar = fileBars.Last();

            var memIdx = memBars.BinarySearch(importedBar.Time, bar => bar.Time);
            if (memIdx >= 0)
            {
                var trashBarIdx = memIdx;
                // Removes memory bars before the matched bar that are not older than the first
                // refetched bar. The loop ends at the last older bar, or at -1.
                while (--trashBarIdx >= 0 && memBars[trashBarIdx].Time >= fileBars[0].Time)
                {
                    memBars.RemoveAt(trashBarIdx);
                }

                memIdx = trashBarIdx + 1;

                // Inserting in reverse at a fixed index leaves the refetched bars, minus the last
                // one, in time order ahead of the matched bar. Example: memory 9:55, 10:00, 10:05,
                // 10:10 with refetched 10:00, 10:05 first drops 10:00, then inserts the refetched
                // 10:00 at index 1, and memIdx becomes 2 (10:05).
                for (int i = fileBars.Length - 2; i >= 0; i--)
                {
                    memBars.Insert(memIdx, fileBars[i]);
                }

                memIdx += fileBars.Length - 1;

                if (barReport.LastTickId != null)
                {
                    var tickIdBufferIdx = tickIdBuffer.BinarySearch(barReport.LastTickId.Value);
                    var existingBar = memBars[memIdx];
                    // When the source's last tick id is in the buffer, the volume is the imported
                    // volume plus the ticks buffered after that id. Example: buffer a, b, c, d
                    // with last id b and volume 10 give 10 + 4 - 1 - 1 = 12. Otherwise the larger
                    // of the two volumes is used.
                    var volume = tickIdBufferIdx >= 0
                        ? importedBar.Volume + (uint)tickIdBuffer.Count - (uint)tickIdBufferIdx - 1
                        : Math.Max(importedBar.Volume, existingBar.Volume);

                    // Open comes from the source, close and time from memory; high and low span
                    // both bars.
                    memBars[memIdx] = new HistoryBar
                    {
                        Time = existingBar.Time,
                        Open = importedBar.Open,
                        Hi = Math.Max(existingBar.Hi, importedBar.Hi),
                        Low = Math.Min(existingBar.Low, importedBar.Low),
                        Close = existingBar.Close,
                        Volume = volume
                    };
                }
            }

            var context = new HistoryContext(
                availabilityLimits: new RangeLimits<DateTime>(barReport.AvailableFrom, barReport.AvailableTo),
                lastTickId: tickIdBuffer.Count > 0 ? tickIdBuffer.Last() : LastTickId
            );

            var resultChains = memBars
                .Buffer(SymbolHistory.MaxCountPerChunk)
                .Select((bars, index) => new ChainChunk<HistoryBar>(new ChunkId(syncPeriod, Convert.ToByte(index)), bars))
                .ToArray();

            return new PeriodQueryResult<ChainChunk<HistoryBar>>(context, syncPeriod, resultChains);
        }

        private int CountBarsInRange(RangeLimits<DateTime> barRange)
        {
            // Counts bar starts from the range start through the range end. Example: 10:00 to
            // 10:15 in five-minute steps gives 10:00, 10:05, 10:10, 10:15, which is 4. An end at
            // or before the start gives 1.
            int itemCount = 1;
            var barTime = barRange.Start;
            var periodicity = Periodicity;

            while ((barTime += periodicity) <= barRange.End)
            {
                itemCount++;
            }

            return itemCount;
        }
    }
}
