/*
 * Adapts a source of compressed FileChunk containers into a source of ChainChunk item lists. Ids
 * and storage level pass through unchanged, and Read deserializes a container's content with a
 * ZipSerializer built from the given formatter and file name.
 */
using System.Collections.Generic;
using ZalraVo.Common.Time;
using ZalraVo.Server.QuoteHistory.Serialization;

namespace ZalraVo.Server.QuoteHistory.Store
{
  public class ChainChunkSource<T, TChain> : IChunkSource<ChainChunk<T>>
    where TChain : IList<T>, new()
  {
    private readonly IChunkSource<FileChunk> source;
    private readonly ZipSerializer<T, TChain> serializer;

    public ChainChunkSource(IChunkSource<FileChunk> source,
      IFormatter<T> formatter, string fileNameWithoutExtensions)
    {
      if (source == null)
        throw new System.ArgumentNullException("source");
      this.source = source;
      serializer = new ZipSerializer<T, TChain>(formatter, fileNameWithoutExtensions);
    }

    public TimeInterval StorageLevel
    {
      get { return source.StorageLevel; }
    }

    public IList<ChunkId> Ids
    {
      get { return source.Ids; }
    }

    public ZipSerializer<T, TChain> Serializer
    {
      get { return serializer; }
    }

    public ChainChunk<T> Read(ChunkId id, ITransaction transaction = null)
    {
      var container = source.Read(id, transaction);
      // A missing container gives null rather than an empty chunk, and the chunk enumerators drop
      // nulls.
      if (container == null)
        return null;
      var items = serializer.Deserialize(container.Content);
      return new ChainChunk<T>(id, items);
    }
  }
}
