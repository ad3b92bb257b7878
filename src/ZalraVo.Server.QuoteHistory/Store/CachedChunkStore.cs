/*
 * Adds writes and deletes to the cached source, changing the store first and then the cache. If
 * the store call throws, the cache is left as it was. Dispose does nothing.
 */
using System;
using ZalraVo.Server.QuoteHistory.Caching;
namespace ZalraVo.Server.QuoteHistory.Store
{
  public class CachedChunkStore<TChunk> : CachedChunkSource<TChunk>, IChunkStore<TChunk>, IChunkSource<TChunk>, IDisposable where TChunk : IChunk
  {
    private readonly IChunkStore<TChunk> store;
    public CachedChunkStore(ICache cache, IChunkStore<TChunk> store)
      : base(cache, store)
    {
      this.store = store;
    }
    public void Write(TChunk file, ITransaction transaction = null)
    {
      this.store.Write(file, transaction);
      // Replaces any cached copy, so later reads return the chunk just written.
      this.Cache.AddOrUpdate(CachedChunkSource<TChunk>.CreateCacheKey(file.Id), file);
    }
    public void Delete(ChunkId chunkId, ITransaction transaction = null)
    {
      this.store.Delete(chunkId, transaction);
      this.Cache.Remove(CachedChunkSource<TChunk>.CreateCacheKey(chunkId));
    }
    public void Dispose()
    {
    }
  }
}
