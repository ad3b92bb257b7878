#region

using System;
using System.IO;
using ZalraVo.Server.Monitoring;

#endregion

namespace ZalraVo.Server.QuoteHistory.Store.Ntfs
{
    /// <summary>
    /// IHistoryStore implementation for NTFS filesystem.
    /// </summary>
    public class NtfsHistoryStore : IHistoryStore, IDisposable
    {
        /// <summary>
        /// Root folder that holds one escaped folder per symbol.
        /// </summary>
        private readonly string path;
        private readonly IMonitoringService monitoringService;

        /// <summary>
        /// Picks the meta storage for stores created later; existing stores keep theirs.
        /// </summary>
        public bool IsSingleMetaFile
        {
            get; set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NtfsHistoryStore"/> class.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <exception cref="System.NotSupportedException"></exception>
        public NtfsHistoryStore(string folderPath, IMonitoringService monitoringService)
        {
            // Only the root drive is checked; a mount point below it is not.
            var drive = new DriveInfo(Path.GetPathRoot(folderPath));

            // Kernel transactions used for writes work only on NTFS, so other file systems are
            // refused at once.
            if (string.Compare("ntfs", drive.DriveFormat, StringComparison.OrdinalIgnoreCase) != 0)
            {
                throw new NotSupportedException(drive.DriveFormat + " filesystem is not supported.");
            }

            // Does nothing if the folder already exists.
            Directory.CreateDirectory(folderPath);

            this.path = folderPath;
            this.monitoringService = monitoringService;
        }

        /// <summary>
        /// Gets a list of series.
        /// </summary>
        /// <returns>List of series.</returns>
        public string[] ListSymbols()
        {
            return NtfsSymbolHistoryStore.ListSymbols(path);
        }

        /// <summary>
        /// Opens a series.
        /// </summary>
        /// <param name="symbol">Series name.</param>
        /// <returns>ISymbolHistoryStore interface.</returns>
        public ISymbolHistoryStore CreateSymbolHistoryStore(string symbol)
        {
            // The two modes keep checksums in different files, so switching mode on existing data
            // does not carry them over.
            if (!IsSingleMetaFile)
            {
                return new NtfsSymbolHistoryStore(path, symbol, monitoringService, MetaStorageType.PerPeriodicity);
            }
            return new NtfsSymbolHistoryStore(path, symbol, monitoringService, MetaStorageType.PerSymbol);
        }

        /// <summary>
        /// Deletes a series.
        /// </summary>
        /// <param name="symbol">Series name.</param>
        public bool DeleteSymbolHistoryStore(string symbol)
        {
            return NtfsSymbolHistoryStore.Delete(path, symbol);
        }

        /// <summary>
        /// Renames a series.
        /// </summary>
        /// <param name="oldSymbol">Series name.</param>
        /// <param name="newSymbol">New series name.</param>
        public void RenameSymbolHistoryStore(string oldSymbol, string newSymbol)
        {
            NtfsSymbolHistoryStore.Rename(path, oldSymbol, newSymbol);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>   
        public void Dispose()
        {
        }
    }
}
