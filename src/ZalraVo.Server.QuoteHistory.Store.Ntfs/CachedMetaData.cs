/*
 * Keeps one shared in-memory table per meta file path, held in a process-wide static dictionary
 * keyed by that path. Each table maps a period key string to a sorted list of chunk ids and their
 * CRC32 hashes. LoadItems fills the table from the file and UnloadItems writes the whole table
 * back, through a kernel transaction when one is given. Lists are handed out by reference, so
 * every user of the same path sees the same objects.
 */
#region

using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Alphaleonis.Win32.Filesystem;
using ZalraVo.Server.QuoteHistory;

#endregion

namespace ZalraVo.Server.QuoteHistory.Store.Ntfs
{
    public class CachedMetaData
    {
        /// <summary>
        /// Keys are compared as plain strings, so two different spellings of one file get separate
        /// instances.
        /// </summary>
        private static readonly ConcurrentDictionary<string, CachedMetaData> Instances = new ConcurrentDictionary<string, CachedMetaData>();

        private readonly string _filePath;

        /// <summary>
        /// LoadItems can replace this reference, so a dictionary or list obtained earlier may no
        /// longer be part of the cache.
        /// </summary>
        private ConcurrentDictionary<string, SortedList<ChunkId, Crc32Hash>> _itemsCache = new ConcurrentDictionary<string, SortedList<ChunkId, Crc32Hash>>();

        private CachedMetaData(string path)
        {
            _filePath = path;
            // OpenOrCreate leaves an empty file when none exists, so later reads find a file, and
            // LoadItems treats its zero length as no data.
            using (var s = Alphaleonis.Win32.Filesystem.File.Open(_filePath, FileMode.OpenOrCreate))
            {
                s.Close();
            }
        }


        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static CachedMetaData Instance(string path)
        {
            // Under contention GetOrAdd may run the factory more than once, but only one instance
            // is stored.
            return Instances.GetOrAdd(path, s => new CachedMetaData(s));
        }

        private readonly BinaryFormatter _fmt = new BinaryFormatter();

        /// <summary>
        /// Gets a value indicating whether this instance is changed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is changed; otherwise, <c>false</c>.
        /// </value>
        public bool IsChanged { get; private set; }

        public ConcurrentDictionary<string, SortedList<ChunkId, Crc32Hash>> GetAllMetaData()
        {
            return _itemsCache;
        }

        public SortedList<ChunkId, Crc32Hash> GetMetaData(string period)
        {
            // An unknown period gets a new empty list that is stored, so it is written on the next
            // UnloadItems.
            var result = _itemsCache.GetOrAdd(period, s => new SortedList<ChunkId, Crc32Hash>());
            return result;
        }

        public SortedList<ChunkId, Crc32Hash> UpdateMetaData(string period, SortedList<ChunkId, Crc32Hash> data)
        {
            // Both branches store the caller's list itself, replacing any existing one.
            var d = _itemsCache.AddOrUpdate(period, a => data, (k, v) => data);
            return d;
        }

        public void UnloadItems(KernelTransaction transaction, string hashPeriod)
        {
            using (var stream = new MemoryStream())
            {
                // Every period's list goes into one byte array, so each call rewrites the whole
                // file.
                _fmt.Serialize(stream, _itemsCache);
                if (transaction != null)
                {
                    Alphaleonis.Win32.Filesystem.File.WriteAllBytesTransacted(transaction, _filePath, stream.ToArray());
                }
                else
                {
                    Alphaleonis.Win32.Filesystem.File.WriteAllBytes(_filePath, stream.ToArray());
                }
            }
        }

        public void LoadItems(bool reload, KernelTransaction transaction, string hashPeriod)
        {
            // With reload false and, say, three periods already cached, the file is not read.
            if (!reload && _itemsCache.Count > 0)
            {
                return;
            }
            using (var stream = transaction == null ? new MemoryStream(Alphaleonis.Win32.Filesystem.File.ReadAllBytes(_filePath)) : new MemoryStream(Alphaleonis.Win32.Filesystem.File.ReadAllBytesTransacted(transaction, _filePath)))
            {
                // A zero-length file leaves the current cache as it is.
                if (stream.Length > 0)
                {
                    _itemsCache = (ConcurrentDictionary<string, SortedList<ChunkId, Crc32Hash>>)_fmt.Deserialize(stream);
                }
            }
        }
    }
}
