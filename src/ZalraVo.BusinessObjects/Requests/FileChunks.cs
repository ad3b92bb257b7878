/*
 * Describes a file transfer split into numbered chunks. A FileChunkRequest names a file and a
 * chunk index. Each FileChunk answer carries its bytes plus the totals needed to tell when the
 * transfer is complete.
 */
using System.Linq;
using ZalraVo.Common;

namespace ZalraVo.BusinessObjects.Requests
{
    public class FileChunkRequest : Request
    {
        public string FileId { get; set; }
        public int ChunkId { get; set; }

        public override string ToString()
        {
            var b = new BriefToStringBuilder(this);
            b.Append("FileId", FileId);
            // The chunk index is logged under the label NextChunk.
            b.Append("NextChunk", ChunkId);
            return b.GetResult();
        }
    }

    public class FileChunk
    {
        public string FileId { get; set; }
        public int ChunkId { get; set; }
        public int TotalChunks { get; set; }
        public int FileSize { get; set; }

        public byte[] FileBytes { get; set; }
        public int StartPos { get; set; }
        public int Length { get; set; }

        /// <summary>
        /// Chunks are numbered from zero, so with TotalChunks 4, chunk 3 is the last one and chunks
        /// 0 to 2 are not.
        /// </summary>
        public bool IsLast { get { return ChunkId == TotalChunks - 1; } }

        public override string ToString()
        {
            var b = new BriefToStringBuilder(this);
            b.Append("FileId", FileId);
            b.Append("ChunkId", ChunkId);
            b.Append("TotalChunks", TotalChunks);
            b.Append("FileSize", FileSize);
            b.Append("IsLast", IsLast);
            return b.GetResult();
        }
    }
}
