/*
 * Puts a cache in front of another chunk source. Reads go through ICache.GetOrAdd, so the wrapped
 * source is asked only on a cache miss. Ids and storage level come straight from the wrapped
 * source.
 */
using System;
using System.Collections.Generic;
using ZalraVo.Common.Time;
using ZalraVo.Server.QuoteHistory.Caching;
namespace ZalraVo.Server.QuoteHistory.Store
{
  public class CachedChunkSource<TChunk> : IChunkSource<TChunk> where TChunk : IChunk
  {
    private readonly ICache cache;
    private readonly IChunkSource<TChunk> source;
    public CachedChunkSource(ICache cache, IChunkSource<TChunk> source)
    {
      if (cache == null)
        throw new ArgumentNullException("cache");
      if (source == null)
        throw new ArgumentNullException("source");
      this.cache = cache;
      this.source = source;
    }
    public TimeInterval StorageLevel
    {
      get
      {
        return this.source.StorageLevel;
      }
    }
    public IList<ChunkId> Ids
    {
      get
      {
        return this.source.Ids;
      }
    }
    public ICache Cache
    {
      get
      {
        return this.cache;
      }
    }
    public TChunk Read(ChunkId id, ITransaction transaction = null)
    {
      // The transaction reaches the source only on a miss. A hit returns the cached chunk whatever
      // transaction is passed.
      return (TChunk) this.cache.GetOrAdd(CachedChunkSource<TChunk>.CreateCacheKey(id), key => this.source.Read(id, transaction));
    }
    protected static string CreateCacheKey(ChunkId chunkId)
    {
      // The key is the start time in the sortable "s" pattern, plus "/n" for parts above 0.
      // Storage level is not part of the key.
      string key = chunkId.Period.StartsAt.ToString("s");
      if (chunkId.PartNumber == 0)
        return key;
      return key + "/" + chunkId.PartNumber;
    }
  }
}
