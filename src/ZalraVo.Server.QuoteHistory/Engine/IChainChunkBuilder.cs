/*
 * Takes ticks through Append, reporting an AppendResult, and exposes its chunk id and snapshots.
 */
using ZalraVo.BusinessObjects;
using ZalraVo.Server.QuoteHistory.Store;

namespace ZalraVo.Server.QuoteHistory.Engine
{
    public interface IChainChunkBuilder<T>
    {
        ChunkId ChunkId { get; }
        ChainChunk<T> GetSnapshot(bool includeLast);
        AppendResult Append(TickValue tick);
    }


}
