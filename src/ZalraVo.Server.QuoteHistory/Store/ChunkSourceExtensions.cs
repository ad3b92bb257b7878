/*
 * Builds chunk-level navigation on any chunk source from its Ids list: first and last id,
 * emptiness, and lazy enumeration of chunks in either direction. Every enumeration overload
 * funnels into the one that takes a start id and a predicate. That overload reverses the id list
 * for descending order, lets BinaryTake choose ids from the start id, and reads each chosen chunk
 * only as the sequence is iterated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraVo.Common.Collections;
using ZalraVo.Server.QuoteHistory.Collections;

namespace ZalraVo.Server.QuoteHistory.Store
{
  public static class ChunkSourceExtensions
  {
    /// <summary>
    /// First and last rely on Ids being in ascending order; on an empty source both MinId and MaxId
    /// return the default ChunkId.
    /// </summary>
    public static ChunkId MinId<TChunk>(this IChunkSource<TChunk> source)
      where TChunk : IChunk
    {
      return source.Ids.FirstOrDefault();
    }

    public static ChunkId MaxId<TChunk>(this IChunkSource<TChunk> source)
      where TChunk : IChunk
    {
      return source.Ids.LastOrDefault();
    }

    public static bool Empty<TChunk>(this IChunkSource<TChunk> source)
      where TChunk : IChunk
    {
      return !source.Ids.Any();
    }

    public static IEnumerable<TChunk> Enumerate<TChunk>(this IChunkSource<TChunk> chunkSource,
      bool ascending, ITransaction transaction = null)
      where TChunk : IChunk
    {
      if (chunkSource == null)
        throw new ArgumentNullException("chunkSource");
      var ids = chunkSource.Ids;
      if (!ids.Any())
        return Enumerable.Empty<TChunk>();
      var startId = ascending ? ids.First() : ids.Last();
      return Enumerate(chunkSource, ascending, startId, transaction);
    }

    public static IEnumerable<TChunk> Enumerate<TChunk>(this IChunkSource<TChunk> chunkSource, bool ascending, 
      ChunkId startId, ITransaction transaction = null)
      where TChunk : IChunk
    {
      return Enumerate(chunkSource, ascending, startId, _ => true, transaction);
    }

    public static IEnumerable<TChunk> Enumerate<TChunk>(this IChunkSource<TChunk> chunkSource, bool ascending,
      ChunkId startId, Predicate<ChunkId> takeWhile, ITransaction transaction = null)
      where TChunk : IChunk
    {
      if (chunkSource == null)
        throw new ArgumentNullException("chunkSource");
      var ids = chunkSource.Ids;

      // Wrapping the ids in ReverseList presents them newest first for the descending walk without
      // copying them into a new list.
      if (!ascending)
        ids = new ReverseList<ChunkId, IList<ChunkId>>(ids);

      // Reads are deferred, one per selected id, and chunks that the source returns as null or
      // default are dropped rather than yielded.
      return ids.BinaryTake(ascending, id => id, startId, takeWhile)
                .Select(id => chunkSource.Read(id, transaction))
                .Where(chunk => !Equals(chunk, default(TChunk)));
    }

    public static IEnumerable<TChunk> Enumerate<TChunk>(this IChunkSource<TChunk> chunkSource, bool ascending,
      ChunkPeriod startPeriod, ITransaction transaction = null)
      where TChunk : IChunk
    {
      // Part index 0 or 255 places the start id at the first or last possible part of the period
      // for the chosen direction.
      var startId = new ChunkId(startPeriod, ascending ? (byte)0 : byte.MaxValue);
      return Enumerate(chunkSource, ascending, startId, transaction);
    }

    public static IEnumerable<TChunk> Enumerate<TChunk>(this IChunkSource<TChunk> chunkSource, bool ascending,
      ChunkPeriod startPeriod, Predicate<ChunkId> takeWhile, ITransaction transaction = null)
      where TChunk : IChunk
    {
      var startId = new ChunkId(startPeriod, ascending ? (byte)0 : byte.MaxValue);
      return Enumerate(chunkSource, ascending, startId, takeWhile, transaction);
    }
  }
}
