/*
 * A stored chunk, identified by its ChunkId.
 */
namespace ZalraVo.Server.QuoteHistory.Store
{
    public interface IChunk
    {
        ChunkId Id { get; }
    }
}
