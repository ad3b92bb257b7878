/*
 * Adds writing and deleting to a readable chunk source. Either call can run inside a transaction
 * or, when none is given, without one.
 */
using System;


namespace ZalraVo.Server.QuoteHistory.Store
{
    public interface IChunkStore<TChunk> : IChunkSource<TChunk>, IDisposable where TChunk : IChunk
    {
        void Write(TChunk file, ITransaction transaction = null);
        void Delete(ChunkId chunkId, ITransaction transaction = null);
    }
}
