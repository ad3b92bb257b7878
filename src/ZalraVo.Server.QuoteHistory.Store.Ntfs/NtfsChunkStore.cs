#region

using System;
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
    public class NtfsChunkStore : ChunkStoreBase<KernelTransaction>
    {
        /// <summary>
        /// Absolute path of symbol folder (there are all hourly folders stored)
        /// </summary>
        protected readonly string symbolFolderPath;

        /// <summary>
        /// Folder path relative to [history > symbol] which is dependent on storage interval.
        /// </summary>
        protected readonly string relativeFolderPathPattern;

        /// <summary>
        /// Full path of file containing metainfo
        /// </summary>
        protected readonly string chunkDescriptorFilePath;

        /// <summary>
        /// Turns the descriptor list into the bytes of the descriptor file and back.
        /// </summary>
        protected readonly MetaFileSerializer descriptorsSerializer;

        private readonly string chunkName;

        /// <summary>
        /// Dictionary of metainfo in memory.
        /// </summary>
        protected SortedList<ChunkId, Crc32Hash> hashes;

        /// <summary>
        /// Set only by code outside this class; WriteDescriptorFile clears it after any write.
        /// </summary>
        protected bool flushDescriptorsOnDispose;

        /// <summary>
        /// Set only by the constructor used by the single meta file store.
        /// </summary>
        protected string metaFilePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="NtfsChunkStore"/> class.
        /// </summary>
        /// <param name="symbolFolderPath">The symbol folder path.</param>
        /// <param name="symbol">The symbol.</param>
        /// <param name="historyPeriodicity">The history periodicity.</param>
        /// <param name="fileNameWithoutExtension">The file name without extension.</param>
        public NtfsChunkStore(string symbolFolderPath, string symbol, TimeInterval historyPeriodicity, string fileNameWithoutExtension, IMonitoringService monitoringService)
            : base(symbol, fileNameWithoutExtension, historyPeriodicity, monitoringService)
        {
            // The public constructor loads descriptors from the per-kind file right away.
            this.symbolFolderPath = symbolFolderPath;
            relativeFolderPathPattern = HistoryPath.GetRelativePathFormat(historyPeriodicity);
            chunkName = fileNameWithoutExtension;
            descriptorsSerializer = new MetaFileSerializer(fileNameWithoutExtension, historyPeriodicity);
            chunkDescriptorFilePath = System.IO.Path.Combine(this.symbolFolderPath, AppendExtension(fileNameWithoutExtension));
            hashes = LoadChunkDescriptors(chunkDescriptorFilePath, descriptorsSerializer);
        }

        /// <summary>
        /// Leaves hashes unset; the derived class fills it from the shared meta file after this
        /// runs.
        /// </summary>
        protected NtfsChunkStore(string metaFilePath, string symbolFolderPath, string symbol, TimeInterval historyPeriodicity, string fileNameWithoutExtension, IMonitoringService monitoringService)
            : base(symbol, fileNameWithoutExtension, historyPeriodicity, monitoringService)
        {
            this.symbolFolderPath = symbolFolderPath;
            relativeFolderPathPattern = HistoryPath.GetRelativePathFormat(historyPeriodicity);
            chunkName = fileNameWithoutExtension;
            descriptorsSerializer = new MetaFileSerializer(fileNameWithoutExtension, historyPeriodicity);
            chunkDescriptorFilePath = System.IO.Path.Combine(this.symbolFolderPath, AppendExtension(fileNameWithoutExtension));
            this.metaFilePath = metaFilePath;
        }

        /// <summary>
        /// Metadata property getter and setter
        /// </summary>
        protected override SortedList<ChunkId, Crc32Hash> Metadata
        {
            get { return hashes; }
            set { hashes = value; }
        }

        /// <summary>
        /// Releases resources used by the <see cref="NtfsChunkStore"/>.
        /// </summary>
        /// <param name="disposing">
        ///		<c>true</c> to release both managed and unmanaged resources;
        ///		<c>false</c> to release only unmanaged resources.
        /// </param>
        /// <remarks>
        /// If <paramref name="disposing"/> is <c>true</c>, the method has been called directly
        /// or indirectly by a user's code. Managed and unmanaged resources
        /// can be disposed.<br />
        /// If disposing equals <c>false</c>, the method has been called by the
        /// runtime from inside the finalizer and you should not reference
        /// other objects. Only unmanaged resources can be disposed.
        /// </remarks>
        protected override void Dispose(bool disposing)
        {
            // Only a direct Dispose flushes; the finalizer path writes nothing.
            if (disposing && flushDescriptorsOnDispose)
            {
                WriteDescriptorFile(hashes, null);
            }
        }

        /// <summary>
        /// Implementation of file reading.
        /// </summary>
        /// <param name="id">ChunkId of file to read.</param>
        /// <param name="hash">Crc32 of file to read.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns></returns>
        protected override FileChunk Read(ChunkId id, Crc32Hash hash, ChunkStoreTransaction<KernelTransaction> transaction)
        {
            var filePath = GetFilePath(id);
            var buffer = ReadFile(filePath, transaction);
            return new FileChunk(id, buffer, hash);
        }

        /// <summary>
        /// Implementation of file writing.
        /// </summary>
        /// <param name="file">File Data to write (ChunkId, Hash and content)</param>
        /// <param name="transaction">The transaction.</param>
        protected override void Write(FileChunk file, ChunkStoreTransaction<KernelTransaction> transaction)
        {
            var filePath = GetFilePath(file.Id);

            // Folders are created inside the same transaction, so a rollback removes them along
            // with the file.
            EnsureFolderExists(System.IO.Path.GetDirectoryName(filePath), transaction);

            WriteFile(filePath, file.Content, transaction);

            // Without a transaction the descriptor file is rewritten after every write; with one,
            // OnCommitting does it once.
            if (transaction == null)
            {
                WriteDescriptorFile(hashes, null);
            }
        }

        /// <summary>
        /// Implementation of file deleting.
        /// </summary>
        /// <param name="id">ChunkId of file to delete.</param>
        /// <param name="transaction">The transaction.</param>
        protected override void Delete(ChunkId id, ChunkStoreTransaction<KernelTransaction> transaction)
        {
            var filePath = GetFilePath(id);

            DeleteFile(filePath, transaction);

            // The file is deleted before descriptors are rewritten, so a failure between the two
            // leaves a descriptor for a missing file.
            if (transaction == null)
            {
                WriteDescriptorFile(hashes, null);
            }
        }

        protected override void OnCommitting(ChunkStoreTransaction<KernelTransaction> transaction)
        {
            // The base runs first; enlistment Metadata is null when this store changed nothing in
            // the transaction.
            base.OnCommitting(transaction);

            var enlistment = transaction.EnlistedStores[this];
            if (enlistment.Metadata != null)
            {
                // Writing inside the kernel transaction keeps descriptors in step with the chunk
                // files it holds.
                WriteDescriptorFile(enlistment.Metadata, transaction);
            }
        }

        /// <summary>
        /// Loads metainfo from disk.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="serializer">The serializer.</param>
        /// <returns>Dictionary of all metainfo from disk.</returns>
        private static SortedList<ChunkId, Crc32Hash> LoadChunkDescriptors(string path, MetaFileSerializer serializer)
        {
            var result = new SortedList<ChunkId, Crc32Hash>();
            // A missing descriptor file gives an empty list, as for a new symbol.
            if (System.IO.File.Exists(path))
            {
                var content = System.IO.File.ReadAllBytes(path);
                var descriptors = serializer.Deserialize(content);
                foreach (var descriptor in descriptors)
                {
                    // Add throws on a duplicate ChunkId, so a file with repeated ids fails to
                    // load.
                    result.Add(descriptor.Id, descriptor.Hash);
                }
            }

            return result;
        }

        /// <summary>
        /// Ensures the folder exists.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="transaction">The transaction.</param>
        private static void EnsureFolderExists(string folderPath, ChunkStoreTransaction<KernelTransaction> transaction)
        {
            if (transaction == null)
            {
                Directory.CreateDirectory(folderPath);
            }
            else
            {
                Directory.CreateDirectoryTransacted(transaction.InnerTransaction, folderPath);
            }
        }

        /// <summary>
        /// Writes the metainfo file.
        /// </summary>
        /// <param name="hashes">The chunk descriptors.</param>
        /// <param name="transaction">The transaction.</param>
        protected virtual void WriteDescriptorFile(SortedList<ChunkId, Crc32Hash> hashes, ChunkStoreTransaction<KernelTransaction> transaction)
        {
            // Builds descriptors lazily from the parallel key and value lists, without copying
            // them.
            var descriptorList = new CalculatedList<FileChunkDescriptor>(index => new FileChunkDescriptor(hashes.Keys[index], hashes.Values[index]), hashes.Count);
            var content = descriptorsSerializer.Serialize(descriptorList);
            WriteFile(chunkDescriptorFilePath, content, transaction);
            flushDescriptorsOnDispose = false;
        }

        /// <summary>
        /// Reads all bytes of the file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>Bytes of the file.</returns>
        private static byte[] ReadFile(string path, ChunkStoreTransaction<KernelTransaction> transaction)
        {
            if (transaction == null)
            {
                return System.IO.File.ReadAllBytes(path);
            }
            // The transacted read sees files written earlier in the same uncommitted transaction.
            return File.ReadAllBytesTransacted(transaction.InnerTransaction, path);
        }

        /// <summary>
        /// Writes all bytes of the file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="content">Bytes of the file.</param>
        /// <param name="transaction">The transaction.</param>
        private static void WriteFile(string path, byte[] content, ChunkStoreTransaction<KernelTransaction> transaction)
        {
            if (transaction == null)
            {
                System.IO.File.WriteAllBytes(path, content);
            }
            else
            {
                File.WriteAllBytesTransacted(transaction.InnerTransaction, path, content);
            }
        }

        /// <summary>
        /// Deletes file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="transaction">The transaction.</param>
        private static void DeleteFile(string path, ChunkStoreTransaction<KernelTransaction> transaction)
        {
            if (transaction == null)
            {
                System.IO.File.Delete(path);
            }
            else
            {
                File.DeleteTransacted(transaction.InnerTransaction, path);
            }
        }

        /// <summary>
        /// Appends extension to the path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Same path with the extension.</returns>
        private static string AppendExtension(string path)
        {
            // Used both for chunk files and for the descriptor file.
            return path + ".zip";
        }

        /// <summary>
        /// Calculates filePath based on chunkId information.
        /// </summary>
        /// <param name="chunkId">The chunk identifier.</param>
        /// <returns></returns>
        private string GetFilePath(ChunkId chunkId)
        {
            // The folder comes from the period start time, e.g. a start of 2015-03-07 14:00 with
            // the Hour1 pattern gives "2015\03\07\14".
            var relativeFolderPath = chunkId.Period.StartsAt.ToString(relativeFolderPathPattern);
            var path = System.IO.Path.Combine(symbolFolderPath, relativeFolderPath, chunkName);
            // Part 0 has no suffix; part 2 of "ticks" becomes "ticks.2.zip".
            if (chunkId.PartNumber > 0)
            {
                path += "." + chunkId.PartNumber;
            }

            return AppendExtension(path);
        }
    }
}
