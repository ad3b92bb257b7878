/*
 * Holds one chunk's items in memory and turns them into a compressed FileChunk on demand,
 * optionally caching the result on the instance. The extension methods read a time range from a
 * source of such chunks. They align the start time to the periodicity and build a starting chunk
 * id from it. The chunk-level enumerator then walks chunks in the chosen direction, and the edge
 * chunks are binary-searched so that only items from the start onward that satisfy the predicate
 * are yielded. Items within a chunk are treated as ordered by Time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using ZalraVo.Server.QuoteHistory.Collections;
using ZalraVo.Server.QuoteHistory.Serialization;

namespace ZalraVo.Server.QuoteHistory.Store
{
  public class ChainChunk<T> : IChunk
  {
    private readonly ChunkId id;
    private readonly IList<T> items;

    /// <summary>
    /// Once a call with cacheResult set fills this, every Serialize overload returns it without
    /// reading items again.
    /// </summary>
    private FileChunk fileChunk;

    public ChainChunk(ChunkId id, IList<T> items)
    {
      if (id == default(ChunkId))
        throw new ArgumentException("Invalid chunk id.", "id");
      this.id = id;
      if (items == null)
        throw new ArgumentNullException("items");
      this.items = items;
    }

    public IList<T> Items
    {
      get { return this.items; }
    }

    public ChunkId Id
    {
      get { return this.id; }
    }

    /// <summary>
    /// Thread-safe, and the file is kept for later calls.
    /// </summary>
    public FileChunk Serialize<TList>(ZipSerializer<T, TList> serializer)
      where TList : IList<T>, new()
    {
      return Serialize(serializer, true, true);
    }

    /// <summary>
    /// With threadSafe, a cached result is returned without locking; otherwise callers queue on the
    /// items list and the inner overload checks the cache again, so with caching on only the first
    /// caller serializes. With cacheResult false each call serializes anew.
    /// </summary>
    public FileChunk Serialize<TList>(ZipSerializer<T, TList> serializer, bool cacheResult, bool threadSafe)
      where TList : IList<T>, new()
    {
      if (!threadSafe)
        return Serialize(serializer, cacheResult);
      if (fileChunk != null)
        return fileChunk;

      lock (items)
        return Serialize(serializer, cacheResult);
    }

    public FileChunk Serialize<TList>(ZipSerializer<T, TList> serializer, bool cacheResult)
      where TList : IList<T>, new()
    {
      if (fileChunk != null)
        return fileChunk;
      Crc32Hash hash;
      var content = serializer.Serialize(items, out hash);
      var chunk = new FileChunk(id, content, hash);
      if (cacheResult)
        this.fileChunk = chunk;
      return chunk;
    }
  }

  public static class ChainChunkExtensions
  {
    /// <summary>
    /// An empty source yields nothing. Ascending reads begin at the first chunk's period start,
    /// descending at one tick before the last chunk's period end, the last instant inside it.
    /// </summary>
    public static IEnumerable<T> Enumerate<T>(this IChunkSource<ChainChunk<T>> source,
      Periodicity periodicity, bool ascending, ITransaction transaction = null)
      where T : ITimeStamped
    {
      if (source == null)
        throw new ArgumentNullException("source");
      if (source.Empty())
        return Enumerable.Empty<T>();
      var startFrom = ascending
                        ? source.MinId().Period.StartsAt
                        : source.MaxId().Period.EndsAt.AddTicks(-1);
      return Enumerate(source, periodicity, ascending, startFrom, transaction);
    }

    public static IEnumerable<T> Enumerate<T>(this IChunkSource<ChainChunk<T>> source,
      Periodicity periodicity, bool ascending, DateTime startFrom, ITransaction transaction = null)
      where T : ITimeStamped
    {
      return Enumerate(source, periodicity, ascending, startFrom, _ => true, transaction);
    }

    public static IEnumerable<T> Enumerate<T>(this IChunkSource<ChainChunk<T>> source,
      Periodicity periodicity, bool ascending, DateTime startFrom,
      Predicate<DateTime> takeWhile, ITransaction transaction = null)
      where T : ITimeStamped
    {
      // Part index 0 or 255 makes the start id the first or last possible part of its period in
      // the direction of travel.
      var startPartIndex = (byte)(ascending ? 0 : byte.MaxValue);
      return Enumerate(source, periodicity, ascending, startPartIndex, startFrom, takeWhile, transaction);
    }

    public static IEnumerable<T> Enumerate<T>(this IChunkSource<ChainChunk<T>> source,
      Periodicity periodicity, bool ascending, byte startPartIndex, DateTime startFrom,
      Predicate<DateTime> takeWhile, ITransaction transaction = null)
      where T : ITimeStamped
    {
      if (source == null)
        throw new ArgumentNullException("source");
      startFrom = AlignQueryTime(startFrom, periodicity, ascending);

      var startPeriod = ChunkPeriod.Create(startFrom, source.StorageLevel);
      var startId = new ChunkId(startPeriod, startPartIndex);
      // The chunk containing the start is tested at the aligned start time, other chunks from their
      // aligned edge in the direction of travel, so a chunk is dropped only when even its nearest
      // point fails the predicate.
      Predicate<ChunkId> takeAny = chunkId =>
                                     {
                                       var chunkPeriod = chunkId.Period;
                                       if (chunkPeriod.Contains(startFrom))
                                         return takeWhile(startFrom);
                                       if (ascending)
                                         return takeWhile(
                                           AlignQueryTime(chunkPeriod.StartsAt, periodicity, true));
                                       return takeWhile(
                                         AlignQueryTime(chunkPeriod.EndsAt.AddTicks(-1), periodicity, false));
                                     };
      // Ascending gives -1 for items before startFrom, 0 while takeWhile holds and 1 after that;
      // descending mirrors the signs. In both directions a time-ordered chunk therefore gives a
      // block of -1, then 0, then 1 by index, which the binary searches below rely on.
      Func<T, int> compare;
      if (ascending)
        compare = item =>
                    {
                      var time = item.Time;
                      if (time < startFrom)
                        return -1;
                      return takeWhile(time) ? 0 : 1;
                    };
      else
        compare = item =>
                    {
                      var time = item.Time;
                      if (time > startFrom)
                        return 1;
                      return takeWhile(time) ? 0 : -1;
                    };

      foreach (var chunk in source.Enumerate(ascending, startId, takeAny, transaction))
      {
        var items = chunk.Items;

        // First and Last throw on an empty list, so each chunk read here must hold at least one
        // item.
        var chunkStart = items.First().Time;
        var chunkEnd = items.Last().Time;
        // halfSearchAscending means the chunk has items beyond the start point (earlier ascending,
        // later descending); halfSearchDescending means its far item in travel order fails
        // takeWhile. If neither is set, the whole chunk is yielded without searching.
        var halfSearchAscending = ascending 
          ? chunkStart < startFrom
          : chunkEnd > startFrom;
        var halfSearchDescending = !(ascending
          ? takeWhile(chunkEnd)
          : takeWhile(chunkStart));

        var startIndex = 0;
        var endIndex = items.Count - 1;

        // The low index bound needs a search ascending when items precede the start, and
        // descending when the oldest item fails takeWhile. A negative result means nothing in the
        // chunk matches, so the chunk is skipped.
        if (ascending && halfSearchAscending || !ascending && halfSearchDescending)
        {
          startIndex = items.BinarySearchFirst(0, compare);
          if (startIndex < 0) continue;
        }

        if (ascending && halfSearchDescending || !ascending && halfSearchAscending)
        {
          endIndex = items.BinarySearchLast(0, startIndex, compare);
        }

        if (ascending)
          for (var i = startIndex; i <= endIndex; ++i)
            yield return items[i];
        else
          for (var i = endIndex; i >= startIndex; --i)
            yield return items[i];
      }
    }

    /// <summary>
    /// Descending rounds down to the start of the period containing time, and ascending rounds up
    /// to the next boundary unless time already sits on one. With a one-minute periodicity,
    /// 10:00:30 gives 10:01:00 ascending and 10:00:00 descending.
    /// </summary>
    public static DateTime AlignQueryTime(this DateTime time, Periodicity periodicity, bool ascending)
    {
      var periodStart = periodicity.GetPeriodStartTime(time);
      if (ascending && periodStart < time)
        periodStart += periodicity;
      return periodStart;
    }
  }
}
