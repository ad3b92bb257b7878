/*
 * A chunk store whose hash list lives as one entry in a per-symbol meta file shared through
 * CachedMetaData, not in a descriptor file of its own. The entry key is built from the symbol and
 * the store's file name, so several stores of one symbol share one file. The Metadata property
 * forwards reads and writes to the cache. WriteDescriptorFile stores the list and then rewrites
 * the whole shared file.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Alphaleonis.Win32.Filesystem;
using ZalraVo.Common.Collections;
using ZalraVo.Common.Time;
using ZalraVo.Server.Monitoring;
using ZalraVo.Server.QuoteHistory.Serialization;

#endregion

namespace ZalraVo.Server.QuoteHistory.Store.Ntfs
{
    /// <summary>
    /// IFileChunkStore implementation for NTFS filesystem.
    /// </summary>
    public class NtfsChunkSingleMetaFileStore : NtfsChunkStore
    {
        private readonly string _metaFilePath;

        /// <summary>
        /// Shared with every store that uses the same meta file path.
        /// </summary>
        private readonly CachedMetaData _cachedMetaData;

        private readonly string _hashPeriodId;

        public static string BuildHashPeriodString(string symbol, string fileNameWithoutExtension)
        {
            // For example, symbol "EURUSD" and name "ticks" give "EURUSD/ticks".
            return symbol + "/" + fileNameWithoutExtension;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NtfsChunkSingleMetaFileStore" /> class.
        /// </summary>
        /// <param name="metaFilePath">The meta file path.</param>
        /// <param name="symbolFolderPath">The symbol folder path.</param>
        /// <param name="symbol">The symbol.</param>
        /// <param name="historyPeriodicity">The history periodicity.</param>
        /// <param name="fileNameWithoutExtension">The file name without extension.</param>
        public NtfsChunkSingleMetaFileStore(string metaFilePath, string symbolFolderPath, string symbol, TimeInterval historyPeriodicity, string fileNameWithoutExtension, IMonitoringService monitoringService)
            : base(metaFilePath, symbolFolderPath, symbol, historyPeriodicity, fileNameWithoutExtension, monitoringService)
        {
            _metaFilePath = metaFilePath;
            _hashPeriodId = BuildHashPeriodString(symbol, fileNameWithoutExtension);
            // The key and the cache must be set before LoadChunkDescriptors, because the Metadata
            // getter uses both.
            _cachedMetaData = CachedMetaData.Instance(_metaFilePath);


            LoadChunkDescriptors();
        }

        protected override SortedList<ChunkId, Crc32Hash> Metadata
        {
            // Reading creates and registers an empty list if this key has no entry yet.
            get { return _cachedMetaData.GetMetaData(_hashPeriodId); }
            set { _cachedMetaData.UpdateMetaData(_hashPeriodId, value); }
        }

        /// <summary>
        /// Loads the chunk descriptors.
        /// </summary>
        private void LoadChunkDescriptors()
        {
            // A reload is requested only when this store's list is empty.
            _cachedMetaData.LoadItems(Metadata.Count <= 0, null, _hashPeriodId);
            // The list is read again after loading because LoadItems may have replaced the whole
            // dictionary, which would discard the list fetched above.
            hashes = Metadata;
        }

        protected override void WriteDescriptorFile(SortedList<ChunkId, Crc32Hash> updhashes, ChunkStoreTransaction<KernelTransaction> transaction)
        {
            // The list is stored first so that the serialized table contains it.
            Metadata = updhashes;
            _cachedMetaData.UnloadItems(transaction != null ? transaction.InnerTransaction : null, _hashPeriodId);
            // Clears the flag so Dispose does not write the descriptors again.
            flushDescriptorsOnDispose = false;
        }
    }
}
