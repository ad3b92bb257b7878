#region

using System;
using Alphaleonis.Win32.Filesystem;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using ZalraVo.Common.Time;
using ZalraVo.Server.Monitoring;
using ZalraVo.Server.QuoteHistory.Engine;
using ZalraVo.Server.QuoteHistory.Serialization;

#endregion

namespace ZalraVo.Server.QuoteHistory.Store.Ntfs
{
    /// <summary>
    /// Chooses between one descriptor file per data kind and one meta.dat shared by the symbol.
    /// </summary>
    public enum MetaStorageType 
    { 
        PerPeriodicity,
        PerSymbol
    }
    /// <summary>
    /// ISymbolHistoryStore implementation for NTFS filesystem.
    /// </summary>
    public class NtfsSymbolHistoryStore : ISymbolHistoryStore, IDisposable
    {
        /// <summary>
        /// Placed in the symbol folder when PerSymbol storage is used.
        /// </summary>
        public const string MetaInfoFileName = "meta.dat";
        /// <summary>
        /// Symbol name.
        /// </summary>
        private readonly string symbol;

        private readonly IMonitoringService monitoringService;

        /// <summary>
        /// Full path of the folder which contains hourly folders.
        /// </summary>
        private readonly string symbolFolderPath;

        private MetaStorageType _metaStorageType;

        /// <summary>
        /// Initializes a new instance of the <see cref="NtfsSymbolHistoryStore"/> class.
        /// </summary>
        /// <param name="historyFolderPath">The history folder path.</param>
        /// <param name="symbol">The symbol.</param>
        public NtfsSymbolHistoryStore(string historyFolderPath, string symbol, IMonitoringService monitoringService, MetaStorageType msType = MetaStorageType.PerPeriodicity)
        {
            this.symbol = symbol;
            this.monitoringService = monitoringService;
            this.symbolFolderPath = GetSymbolFolderPath(historyFolderPath, symbol);

            _metaStorageType = msType;
            // Creates the symbol folder as soon as a store is opened, even if nothing is written.
            Directory.CreateDirectory(this.symbolFolderPath);
        }

        /// <summary>
        /// Enumerates directories in history root.
        /// </summary>
        /// <param name="historyFolderPath">The history folder path.</param>
        /// <returns>List of symbol names.</returns>
        public static string[] ListSymbols(string historyFolderPath)
        {
            var result = Alphaleonis.Win32.Filesystem.Directory.GetDirectories(historyFolderPath);
            for (int i = 0; i < result.Length; i++)
            {
                // Folder names hold escaped symbols, so they are unescaped to give names back.
                result[i] = Uri.UnescapeDataString(Path.GetFileName(result[i]));
            }
            return result;
        }

        /// <summary>
        /// Renames a symbol directory in root of history.
        /// </summary>
        /// <param name="historyFolderPath">The history folder path.</param>
        /// <param name="oldSymbol">The old symbol.</param>
        /// <param name="newSymbol">The new symbol.</param>
        public static void Rename(string historyFolderPath, string oldSymbol, string newSymbol)
        {
            var oldFolderPath = GetSymbolFolderPath(historyFolderPath, oldSymbol);
            var newFolderPath = GetSymbolFolderPath(historyFolderPath, newSymbol);

            // The move runs in a kernel transaction and is undone if it throws.
            using (var transaction = new KernelTransaction())
            {
                try
                {
                    // Fails if a folder for the new symbol already exists.
                    Directory.MoveTransacted(transaction, oldFolderPath, newFolderPath);
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes symbol directory in history root directory.
        /// </summary>
        /// <param name="historyFolderPath">The history folder path.</param>
        /// <param name="symbol">The symbol.</param>
        /// <returns><c>true</c> if symbol folder existed and was deleted.</returns>
        public static bool Delete(string historyFolderPath, string symbol)
        {
            var symbolFolderPath = GetSymbolFolderPath(historyFolderPath, symbol);

            using (var transaction = new KernelTransaction())
            {
                // The existence check runs in the same transaction as the delete.
                if (Directory.ExistsTransacted(transaction, symbolFolderPath))
                {
                    try
                    {
                        // Deletes recursively, including read-only files.
                        Directory.DeleteTransacted(transaction, symbolFolderPath, true, true);
                        transaction.Commit();
                        return true;
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }

            // Also reached when no folder exists; the unused transaction is disposed without
            // commit.
            return false;
        }

        /// <summary>
        /// Creates a bar chunk store.
        /// </summary>
        /// <param name="periodicity">Bar chunk periodicity.</param>
        /// <param name="priceType">Bar chunk price type.</param>
        /// <param name="storageLevel">Chunk source storage.</param>
        /// <returns>Chunk Store</returns>
        public IFileChunkStore CreateBarStore(Periodicity periodicity, FxPriceType priceType, TimeInterval storageLevel)
        {
            string fileName = BarHistory.CreateFileNameWithoutExtension(periodicity, priceType);
            return CreateStore(fileName, storageLevel);
        }

        /// <summary>
        /// Creates a tick chunk store.
        /// </summary>
        /// <param name="includeLevel2">Level 2 data included in the store.</param>
        /// <param name="storageLevel">Chunk source storage.</param>
        /// <returns>Chunk Store</returns>
        public IFileChunkStore CreateTickStore(bool includeLevel2, TimeInterval storageLevel)
        {
            string fileName = TickHistory.GetTickFileNameWithoutExtension(includeLevel2);
            return CreateStore(fileName, storageLevel);
        }

        /// <summary>
        /// Starts new chunk store transaction (to write more chunks in one ntfs transaction).
        /// </summary>
        /// <returns>Transaction.</returns>
        public ITransaction CreateTransaction()
        {
            // The caller owns the transaction and must commit or roll it back.
            return new ChunkStoreTransaction<KernelTransaction>(new KernelTransaction());
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
        }

        private static string GetSymbolFolderPath(string historyFolderPath, string symbol)
        {
            // Escaping keeps symbols with characters like '/' or ':' as one valid folder name.
            var escapedSymbol = Uri.EscapeDataString(symbol);
            return Path.Combine(historyFolderPath, escapedSymbol);
        }

        /// <summary>
        /// Creates a chunk store implementation.
        /// </summary>
        /// <param name="fileName">One of tick or bar file names.</param>
        /// <param name="storageInterval">Chunk source storage.</param>
        /// <returns>Chunk Store.</returns>
        private IFileChunkStore CreateStore(string fileName, TimeInterval storageInterval)
        {
            switch (_metaStorageType)
            {
                case MetaStorageType.PerSymbol:
                    // Every store of the symbol passes the same meta.dat path, so they share one
                    // CachedMetaData.
                    return new NtfsChunkSingleMetaFileStore(Path.Combine(this.symbolFolderPath, MetaInfoFileName), this.symbolFolderPath, this.symbol, storageInterval, fileName, monitoringService);
                case MetaStorageType.PerPeriodicity:
                // Unknown values fall back to per-kind descriptor files.
                default:
                    return new NtfsChunkStore(this.symbolFolderPath, this.symbol, storageInterval, fileName, monitoringService);
            }
        }
    }
}
