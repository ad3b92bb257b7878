/*
 * Binds the zip-based base serializer to a ChunkDescriptorFormatter for the given storage level
 * and file name.
 */
using System.Collections.Generic;
using ZalraVo.Common.Time;
using ZalraVo.Server.QuoteHistory.Store;

namespace ZalraVo.Server.QuoteHistory.Serialization
{
	public class MetaFileSerializer : ZipSerializer<FileChunkDescriptor, List<FileChunkDescriptor>>
	{
		public MetaFileSerializer(string fileNameWithoutExtension, TimeInterval chunkStorageLevel)
			: base(new ChunkDescriptorFormatter(chunkStorageLevel), fileNameWithoutExtension)
		{
		}
	}
}
