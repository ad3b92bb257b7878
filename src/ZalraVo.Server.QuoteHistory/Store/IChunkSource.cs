/*
 * Read side of a chunk store: lists ids, reads by id, optionally within a transaction.
 */
using System.Collections.Generic;
using ZalraVo.Common.Time;

namespace ZalraVo.Server.QuoteHistory.Store
{
    public interface IChunkSource<out TChunk> where TChunk : IChunk
    {
        TimeInterval StorageLevel { get; }
        IList<ChunkId> Ids { get; }
        TChunk Read(ChunkId id, ITransaction transaction = null);
    }
}
