/*
 * Defines data-contract messages for market history replies, along with two helpers. The replies
 * carry a requested and an available time range, a symbol and the last tick id, plus either items,
 * hashed file bytes or raw meta-file bytes. MetaFile builds one serialized list of chunk
 * descriptors in a set order: persisted chunks first, then pending flush-queue chunks, then the
 * current chunk. It computes that list on the first read of Content and caches it. SecondPassSync
 * wraps an execute delegate and a dispose delegate so a caller can run a step and release it
 * through using.
 */
namespace ZalraVo.Server.QuoteHistory.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using ZalraVo.BusinessObjects;
    using ZalraVo.Common.Business;
    using ZalraVo.Server.QuoteHistory.Store;

    [DataContract]
    public class MarketHistoryReport : IExtensibleDataObject
    {
        /// <summary>
        /// Holds members that the data contract does not know, so a round trip through
        /// DataContractSerializer keeps them.
        /// </summary>
        [NonSerialized]
        private ExtensionDataObject theData;

        [DataMember]
        public DateTime From { get; set; }

        [DataMember]
        public DateTime To { get; set; }

        [DataMember]
        public DateTime AvailableFrom { get; set; }

        [DataMember]
        public DateTime AvailableTo { get; set; }

        [DataMember]
        public string Symbol { get; set; }

        [DataMember]
        public FeedTickId? LastTickId { get; set; }

        /// <summary>
        /// Lets DataContractSerializer read and write the unknown-member store kept in theData.
        /// </summary>
        public virtual ExtensionDataObject ExtensionData { get { return this.theData; } set { this.theData = value; } }
    }

    [DataContract]
    public class MarketHistoryItemsReport<T> : MarketHistoryReport
    {
        [DataMember]
        public IList<T> Items { get; set; }
    }

    [DataContract]
    public class MarketHistoryFileReport : MarketHistoryReport
    {
        [DataMember]
        public MarketHistoryFile[] Files;
    }

    [DataContract]
    public class MarketBarHistoryFileReport : MarketHistoryFileReport
    {
        [DataMember]
        public HistoryBar? LastBar { get; set; }
    }

    [DataContract]
    public class MarketHistoryMetaFileReport : IExtensibleDataObject
    {
        [NonSerialized]
        private ExtensionDataObject theData;

        [DataMember]
        public byte[] FileBytes;

        public virtual ExtensionDataObject ExtensionData { get { return this.theData; } set { this.theData = value; } }
    }

    [DataContract]
    public class MarketHistoryFile
    {
        [DataMember]
        public string FileId { get; set; }

        [DataMember]
        public string FileHash;

        [DataMember]
        public byte[] FileBytes;
    }

    /// <summary>
    /// Builds a meta file that lists chunk ids with their CRC32 hashes. The list is serialized
    /// once, on the first read of Content, and the same byte array is returned on every later read.
    /// </summary>
    public class MetaFile<T, TList> where T : ITimeStamped where TList : IList<T>, new()
    {
        private readonly IDictionary<ChunkId, Crc32Hash> persistedChunksMetadata;
        private readonly ChainChunk<T>[] flushQueue;
        private readonly ChunkId currentChunkId;
        private readonly Serialization.MetaFileSerializer metaFileSerializer;
        private readonly Serialization.ZipSerializer<T,TList> chunkSerializer;
        private readonly Lazy<byte[]> content;

        public MetaFile(IDictionary<ChunkId, Crc32Hash> persistedChunksMetadata, ChainChunk<T>[] flushQueue, ChunkId currentChunkId,
            Serialization.MetaFileSerializer metaFileSerializer, Serialization.ZipSerializer<T,TList> chunkSerializer)
        {
            if (persistedChunksMetadata == null)
                throw new ArgumentNullException("persistedChunksMetadata");
            if (flushQueue == null)
                throw new ArgumentNullException("flushQueue");
            if (chunkSerializer == null)
                throw new ArgumentNullException("chunkSerializer");

            this.persistedChunksMetadata = persistedChunksMetadata;
            this.flushQueue = flushQueue;
            this.currentChunkId = currentChunkId;
            this.metaFileSerializer = metaFileSerializer;
            this.chunkSerializer = chunkSerializer;
            // With thread safety on, GetContent runs at most once even when readers arrive at the
            // same time. Changes made later to the dictionary or queue are not reflected.
            this.content = new Lazy<byte[]>(GetContent, isThreadSafe: true);
        }

        public byte[] Content
        {
            get
            {
                return content.Value;
            }
        }

        private byte[] GetContent()
        {
            var enumerator = EnumerateDescriptors();
            return metaFileSerializer.Serialize(enumerator);
        }

        private IEnumerable<FileChunkDescriptor> EnumerateDescriptors()
        {
            // Persisted chunks are cut off at the first pending chunk, or at the current chunk
            // when the queue is empty. For example, with queue ids starting at 7, persisted ids 3
            // and 5 are listed, and enumeration stops when id 7 is reached.
            var limitChunkId = flushQueue.Length > 0 ? flushQueue.First().Id : currentChunkId;
            foreach (var kv in persistedChunksMetadata)
            {
                var chunkId = kv.Key;
                // The loop breaks rather than skips, so no key after the first one not below the
                // limit is emitted, even if a smaller key follows it.
                if (!(chunkId < limitChunkId))
                    break;

                var hash = kv.Value;
                yield return new FileChunkDescriptor(chunkId, hash);
            }

            for (int i = 0; i < flushQueue.Length; i++)
            {
                // Each pending chunk is serialized here only to obtain its descriptor.
                var fileChunk = flushQueue[i].Serialize(chunkSerializer, true, true);
                yield return fileChunk.GetDescriptor();
            }

            // The current chunk always ends the list, with a default hash rather than a computed
            // one.
            yield return new FileChunkDescriptor(currentChunkId, default(Crc32Hash));
        }
    }

    public class SecondPassSync : IDisposable
    {
        private readonly Action execute;
        private readonly Action dispose;

        public SecondPassSync(Action execute, Action dispose)
        {
            this.execute = execute;
            this.dispose = dispose;
        }

        public void Execute()
        {
            this.execute();
        }

        public void Dispose()
        {
            this.dispose();
        }
    }
}
