/*
 * Presents a chunk source with new chunks laid over its tail, without writing anything. Source ids
 * before the first appended id are kept, source ids from that id onward are hidden, and the
 * appended ids follow. Read serves appended chunks from memory and the kept range from the wrapped
 * source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraVo.Common.Collections;
using ZalraVo.Common.Time;
using ZalraVo.Server.QuoteHistory.Collections;
namespace ZalraVo.Server.QuoteHistory.Store
{
  public class AppendedChunkSource<TChunk> : IChunkSource<TChunk> where TChunk : IChunk
  {
    private readonly IChunkSource<TChunk> source;
    private readonly SortedList<ChunkId, TChunk> appendedChunks;
    private readonly IList<ChunkId> ids;
    public AppendedChunkSource(
      IChunkSource<TChunk> source,
      IEnumerable<TChunk> chunksToAppend)
    {
      if (source == null)
        throw new ArgumentNullException("source");
      if (chunksToAppend == null)
        throw new ArgumentNullException("chunksToAppend");
      this.source = source;
      this.appendedChunks = new SortedList<ChunkId, TChunk>();
      // SortedList.Add throws ArgumentException on a duplicate id, and its keys stay sorted.
      foreach (TChunk chunk in chunksToAppend)
        this.appendedChunks.Add(chunk.Id, chunk);
      if (this.appendedChunks.Count == 0)
        throw new ArgumentException("None chunks to append.", "chunksToAppend");
      IList<ChunkId> ids = this.source.Ids;
      // Finds the first source id not below the earliest appended id, complementing a negative
      // result into an index. For example, source A,B,C,D with appended C',E gives ids A,B,C',E.
      int splitIndex = source.Ids.BinarySearchFirstGreaterOrEqual<ChunkId, ChunkId>(this.appendedChunks.Keys.First<ChunkId>(), id => id);
      if (splitIndex < 0)
        splitIndex = ~splitIndex;
      if (splitIndex == 0)
      {
        this.ids = this.appendedChunks.Keys;
      }
      else
      {
        this.ids = new ConcatListAdapter<ChunkId>(new RangeList<ChunkId, IList<ChunkId>>(ids, 0, splitIndex), this.appendedChunks.Keys);
      }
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
        return this.ids;
      }
    }
    public TChunk Read(ChunkId id, ITransaction transaction = null)
    {
      TChunk chunk;
      if (this.appendedChunks.TryGetValue(id, out chunk))
        return chunk;
      // Ids outside the kept source range, including hidden ones like D above, return
      // default(TChunk) without reaching the source.
      if (id < this.ids.First<ChunkId>() || id >= this.appendedChunks.Keys.First<ChunkId>())
        return default (TChunk);
      return this.source.Read(id, null);
    }
  }
}
