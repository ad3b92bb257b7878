/*
 * Keeps one symbol's tick history in hourly chunks by adapting the generic ItemHistory engine to
 * ticks. Incoming ticks are stored whole or cut to top of book, depending on includeLevel2, and
 * chunk parts are built by ChunkTicksBuilder. During sync, LoadPeriodChains reads one period's
 * tick files from the sync source. MergeWithCurrentPeriod then joins those ticks with the local
 * ticks of the same period, matching them by tick id and adjusting StartAppendId. The merged ticks
 * are cut into numbered chunk parts of that period.
 */
using ZalraVo.BusinessObjects;
using ZalraVo.BusinessObjects.Messaging;
using ZalraVo.Common.Time;
using ZalraVo.Server.Monitoring;
using ZalraVo.Server.QuoteHistory.Caching;
using ZalraVo.Server.QuoteHistory.Collections;
using ZalraVo.Server.QuoteHistory.Serialization;
using ZalraVo.Server.QuoteHistory.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
namespace ZalraVo.Server.QuoteHistory.Engine
{
  public class TickHistory : ItemHistory<TickValue, HistoryState<TickValue>, TickValueList>
  {
    /// <summary>
    /// The tick file name is one of these two constants, chosen by whether level 2 data is kept.
    /// </summary>
    public const string TickFileNameWithoutExtension = "ticks";
    public const string TickLevel2FileNameWithoutExtension = "ticks level2";
    public const TimeInterval HistoryPeriodicity = TimeInterval.Hours1;
    public static readonly Periodicity TickPeriodicity = Periodicity.None;
    private readonly bool includeLevel2;
    private readonly ILogger logger;
    /// <summary>
    /// Ticks have no bar periodicity; each chunk part holds at most maxCountPerChunk ticks. The
    /// last tick id is set later through InitLastTickId.
    /// </summary>
    public TickHistory(string symbol, IFileChunkStore fileChunkStore, bool includeLevel2, IFormatter<TickValue> formatter, int maxCountPerChunk, ICache cache, bool cacheFiles, Func<ITransaction> transactionFactory, ReaderWriterLockSlim appendLock, ReaderWriterLockSlim flushLock, IMonitoringService monitoringService)
      : base(symbol, TickHistory.TickPeriodicity, fileChunkStore, formatter, new FeedTickId?(), cache, cacheFiles, transactionFactory, (id, items) => new ChunkTicksBuilder(id, maxCountPerChunk, items), appendLock, flushLock, monitoringService)
    {
      this.includeLevel2 = includeLevel2;
      this.logger = monitoringService.GetLogger<TickHistory>();
    }
    /// <summary>
    /// Picks between the two file-name literals above according to level 2 support.
    /// </summary>
    public static string GetTickFileNameWithoutExtension(
      bool level2Supported)
    {
      if (!level2Supported)
        return "ticks";
      return "ticks level2";
    }
    public void InitLastTickId(FeedTickId? lastTickId)
    {
      this.LastTickId = lastTickId;
    }
    /// <summary>
    /// Creates an empty report and lets the inherited overload fill it for state up to the given
    /// time.
    /// </summary>
    public MarketHistoryFileReport QueryHistoryFile(
      HistoryState<TickValue> state,
      DateTime to)
    {
      MarketHistoryFileReport marketHistoryFileReport = new MarketHistoryFileReport();
      this.QueryHistoryFile(state, to, marketHistoryFileReport);
      return marketHistoryFileReport;
    }
    protected override IList<ChainChunk<TickValue>> MergeWithCurrentPeriod(
      PeriodQueryResult<ChainChunk<TickValue>> syncChainsQueryResult,
      List<ChainChunk<TickValue>> localChains,
      IHistorySource syncSource,
      out SecondPassSync secondPass)
    {
      secondPass = null;
      ChunkPeriod syncPeriod = syncChainsQueryResult.Period;
      IList<ChainChunk<TickValue>> chunks = syncChainsQueryResult.Chunks;
      // Capacity is sized 30% above the sync tick count to leave room for local ticks appended
      // after them.
      TickValueList syncTicks = new TickValueList((int) (chunks.Sum<ChainChunk<TickValue>>(chain => chain.Items.Count) * 1.3));
      chunks.ForEach<ChainChunk<TickValue>>(chain => syncTicks.AddRange(chain.Items));
      TickValueList currentTicks = new TickValueList(localChains.Sum<ChainChunk<TickValue>>(chain => chain.Items.Count));
      localChains.ForEach(chain => currentTicks.AddRange(chain.Items));
      // syncTicks must hold at least one tick, because First and Last throw on an empty list.
      FeedTickId firstSyncTickId = syncTicks.First<TickValue>().Id;
      FeedTickId lastSyncTickId = syncTicks.Last<TickValue>().Id;
      // A non-negative result is the local index of the last sync tick. A negative result is the
      // complement of its insertion index.
      int position = currentTicks.BinarySearch<TickValue, FeedTickId>(lastSyncTickId, x => x.Id);
      FeedTickId? startAppendId = this.StartAppendId;
      // Found means both lists share ticks up to that id, so only the local ticks after it are
      // appended below. For example, local ids 1..10 with last sync id 7 give position 6, and ids
      // 8, 9 and 10 are appended.
      if (position >= 0)
      {
        if (startAppendId.HasValue)
        {
          // An append start at or after the first sync tick is moved back to a tick id built from
          // the period start.
          if (startAppendId.Value >= firstSyncTickId)
            this.StartAppendId = new FeedTickId?(new FeedTickId(syncPeriod.StartsAt));
        }
      }
      else
      {
        position = ~position;
        // The last sync tick is newer than every local tick, so the loop below appends nothing.
        if (position == currentTicks.Count)
        {
          if (startAppendId.HasValue)
          {
            // With no local tick in the period no sync tick is dropped.
            if (currentTicks.Count > 0)
            {
              TickValue lastCurrentTick = currentTicks.Last<TickValue>();
              FeedTickId key = lastCurrentTick.Id;
              int firstGreaterIndex = syncTicks.BinarySearchFirstGreater<TickValue, FeedTickId>(key, x => x.Id);
              // Sync ticks with ids above the last local tick are cut off. A negative index means
              // no sync tick is greater.
              if (firstGreaterIndex >= 0)
                syncTicks.RemoveRange(firstGreaterIndex, syncTicks.Count - firstGreaterIndex);
            }
            if (startAppendId.Value >= firstSyncTickId)
              this.StartAppendId = new FeedTickId?(new FeedTickId(syncPeriod.StartsAt));
          }
        }
        else if (position == 0)
        {
          TickValue firstCurrentTick = currentTicks.First<TickValue>();
          FeedTickId firstCurrentTickId = firstCurrentTick.Id;
          if (startAppendId.HasValue)
          {
            // An append start before the first local tick is raised to that tick's id.
            if (startAppendId.Value < firstCurrentTickId)
              this.StartAppendId = new FeedTickId?(firstCurrentTickId);
          }
          // Setting position to -1 makes the loop below start at index 0, so every local tick
          // follows the sync ticks.
          position += -1;
        }
        else
        {
          // The last sync id falls between two local ids without matching either. This case is
          // logged, no local tick is appended, and StartAppendId is cleared.
          int expectedIndex = position;
          FeedTickId prevExpectedId = currentTicks[expectedIndex - 1].Id;
          FeedTickId expectedId = currentTicks[expectedIndex].Id;
          int currentTicksCount = currentTicks.Count;
          int syncTicksCount = syncTicks.Count;
          this.logger.Warn(() => string.Format("Last tick id of the sync chain {0} is not found in the current chain. Expected position is {1}, between {2} and {3}. Current length - {4}, sync length - {5}.", lastSyncTickId, expectedIndex, prevExpectedId, expectedId, currentTicksCount, syncTicksCount));
          position = currentTicks.Count;
          if (startAppendId.HasValue)
            this.StartAppendId = new FeedTickId?();
        }
      }
      // Appends the local ticks that follow position. When position equals Count, nothing is
      // added.
      for (int i = position + 1; i < currentTicks.Count; ++i)
        syncTicks.Add(currentTicks[i]);
      // Each block of up to SymbolHistory.MaxCountPerChunk ticks becomes one part of syncPeriod,
      // numbered from 0 by block index. Convert.ToByte throws OverflowException past part 255.
      return syncTicks.Buffer<TickValue>(SymbolHistory.MaxCountPerChunk).Select<IList<TickValue>, ChainChunk<TickValue>>((bars, index) => new ChainChunk<TickValue>(new ChunkId(syncPeriod, Convert.ToByte(index)), bars)).ToArray<ChainChunk<TickValue>>();
    }
    public override HistoryState<TickValue> GetState()
    {
      IChainChunkBuilder<TickValue> tickBuilder = this.CurrentChainBuilder;
      // With no builder there is no state to report, so null is returned.
      if (this.CurrentChainBuilder == null)
        return null;
      // The state bundles the builder snapshot, the pending flush queue values, the first item and
      // the last tick id.
      return new HistoryState<TickValue>(tickBuilder.GetSnapshot(true), FlushQueue.Values, this.FirstItem, this.LastTickId);
    }
    protected override TickValue CreateItem(TickValue tick)
    {
      // With level 2 the tick is stored as it is; without level 2 only its top of book is kept.
      if (this.includeLevel2)
        return tick;
      return tick.GetTopOfTheBook();
    }
    protected override MarketHistoryMetaFileReport LoadSyncMetadata(
      IFileHistorySource syncSource)
    {
      return syncSource.QueryTickHistoryMetaFile(this.Symbol, this.includeLevel2);
    }
    protected override PeriodQueryResult<ChainChunk<TickValue>> LoadPeriodChains(
      IFileHistorySource syncSource,
      ChunkPeriod period,
      out Crc32Hash lastSourceChunkHash)
    {
      MarketHistoryFileReport periodReport = syncSource.QueryTickHistoryFile(period.StartsAt, this.Symbol, this.includeLevel2);
      HistoryContext context = new HistoryContext(periodReport);
      // A report starting at another time means the source has no file for this period, so an
      // empty result with the default zero hash is returned.
      if (periodReport.From != period.StartsAt)
      {
        lastSourceChunkHash = new Crc32Hash();
        return new PeriodQueryResult<ChainChunk<TickValue>>(context, period, new ChainChunk<TickValue>[0]);
      }
      ChainChunk<TickValue>[] chunks = new ChainChunk<TickValue>[periodReport.Files.Length];
      Crc32Hash periodCrc32Hash = new Crc32Hash();
      for (int partNumber = 0; partNumber < chunks.Length; ++partNumber)
      {
        // Each call overwrites periodCrc32Hash, so the returned hash is that of the last part
        // file. Part numbers follow file order, and Convert.ToByte throws past 255 files.
        TickValueList ticks = this.Serializer.Deserialize(periodReport.Files[partNumber].FileBytes, out periodCrc32Hash);
        chunks[partNumber] = new ChainChunk<TickValue>(new ChunkId(period, Convert.ToByte(partNumber)), ticks);
      }
      lastSourceChunkHash = periodCrc32Hash;
      return new PeriodQueryResult<ChainChunk<TickValue>>(context, period, chunks);
    }
  }
}
