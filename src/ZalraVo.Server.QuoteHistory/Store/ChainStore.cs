/*
 * Adds writing, deleting and disposal to the chain source. Each ChainChunk is serialized into a
 * FileChunk and handed, like a delete, to the underlying file chunk store along with the caller's
 * transaction.
 */
using System;
using System.Collections.Generic;
using ZalraVo.Common.Business;
using ZalraVo.Server.QuoteHistory.Serialization;

namespace ZalraVo.Server.QuoteHistory.Store
{
  public class ChainStore<T, TList> : ChainChunkSource<T, TList>, IChunkStore<ChainChunk<T>>
    where T : ITimeStamped
    where TList : IList<T>, new()
  {
    private readonly IChunkStore<FileChunk> chunkStore;
    private readonly bool disposeChunkStore;

    public ChainStore(IChunkStore<FileChunk> chunkStore,
      IFormatter<T> formatter, string fileNameWithoutExtension,
      bool disposeChunkStore)
      : base(chunkStore, formatter, fileNameWithoutExtension)
    {
      this.chunkStore = chunkStore;
      this.disposeChunkStore = disposeChunkStore;
    }

    public IChunkStore<FileChunk> ChunkStore
    {
      get { return chunkStore; }
    }

    public void Write(ChainChunk<T> chain, ITransaction transaction = null)
    {
      if (chain == null)
        throw new ArgumentNullException("chain");

      // The serialization is cached on the chain, so writing the same chain object again reuses
      // the first result.
      var file = chain.Serialize(Serializer, true, true);
      ChunkStore.Write(file, transaction);
    }

    public void Delete(ChunkId chunkId, ITransaction transaction = null)
    {
      ChunkStore.Delete(chunkId, transaction);
    }

    public void Dispose()
    {
      // The underlying store is disposed only when this instance was told it owns it.
      if (disposeChunkStore)
        ChunkStore.Dispose();
    }
  }
}
