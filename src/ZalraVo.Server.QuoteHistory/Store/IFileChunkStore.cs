/*
 * Specializes the chunk store to file chunks, adding a store name and per-chunk hash metadata.
 */
using System.Collections.Generic;

namespace ZalraVo.Server.QuoteHistory.Store
{
    public interface IFileChunkStore : IChunkStore<FileChunk>, IFileChunkMetadata
    {
        string ChunkName {get;}
    }

    public interface IFileChunkMetadata
    {
        /// <summary>
        /// SortedList keeps the keys sorted, so the hashes come back ordered by chunk id.
        /// </summary>
        SortedList<ChunkId, Crc32Hash> GetMetadata(ITransaction transaction = null);
    }
}
