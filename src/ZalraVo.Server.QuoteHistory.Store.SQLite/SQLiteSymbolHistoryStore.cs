/*
 * Manages one SQLite database file per symbol, named by the URI-escaped symbol plus '.db', and
 * hands out chunk stores that each map to a table inside that file. Each instance keeps one opened
 * connection, and chunk stores and transactions get new connections built from it. Static helpers
 * list, rename and delete the files without opening them.
 */
using System;
using System.Data.SQLite;
using System.IO;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using ZalraVo.Common.Time;
using ZalraVo.Server.Monitoring;
using ZalraVo.Server.QuoteHistory.Engine;

namespace ZalraVo.Server.QuoteHistory.Store.SQLite
{
	public class SQLiteSymbolHistoryStore : ISymbolHistoryStore, IDisposable
	{
		private const string DbFileExtension = ".db";

		private readonly string symbol;
		private readonly IMonitoringService monitoringService;
		private readonly SQLiteConnection connection;
		private readonly string dbFilePath;

		public SQLiteSymbolHistoryStore(string dbFolderPath, string symbol, IMonitoringService monitoringService)
		{
			dbFilePath = GetDbFilePath(dbFolderPath, symbol);
			this.symbol = symbol;
			this.monitoringService = monitoringService;
			// A missing file is created empty; an existing one is reused along with its tables.
			if (!File.Exists(dbFilePath)) SQLiteConnection.CreateFile(dbFilePath);
			connection = new SQLiteConnection("Data Source=" + dbFilePath + ";");
			try
			{
				connection.Open();
			}
			catch
			{
				// Disposing before rethrowing keeps a failed open from leaving the connection
				// behind.
				connection.Dispose();
				throw;
			}
		}

		public static string[] ListSymbols(string historyFolderPath)
		{
			var fileNamesWithExtensions = Directory.GetFiles(historyFolderPath, "*" + DbFileExtension);
			for (int i = 0; i < fileNamesWithExtensions.Length; i++)
			{
				var fileNameWithExtension = fileNamesWithExtensions[i];
				var escapedFileName = Path.GetFileNameWithoutExtension(fileNameWithExtension);
				// File names hold the escaped symbol, so unescaping restores the symbol; only
				// database files in the folder are listed.
				fileNamesWithExtensions[i] = Uri.UnescapeDataString(escapedFileName);
			}
			return fileNamesWithExtensions;
		}

		public static void Rename(string dbFolderPath, string oldSymbol, string newSymbol)
		{
			var oldPath = GetDbFilePath(dbFolderPath, oldSymbol);
			var newPath = GetDbFilePath(dbFolderPath, newSymbol);
			// File.Move throws if there is no file for the old symbol or if a file for the new
			// symbol already exists.
			File.Move(oldPath, newPath);
		}

		public static bool Delete(string dbFolderPath, string symbol)
		{
			var path = GetDbFilePath(dbFolderPath, symbol);
			if (File.Exists(path))
			{
				File.Delete(path);
				return true;
			}
			return false;
		}

		public IFileChunkStore CreateBarStore(Periodicity periodicity, FxPriceType priceType, TimeInterval storageLevel)
		{
			var tableName = BarHistory.CreateFileNameWithoutExtension(periodicity, priceType);
			return CreateStore(tableName, storageLevel);
		}

		public IFileChunkStore CreateTickStore(bool includeLevel2, TimeInterval storageLevel)
		{
			var tableName = TickHistory.GetTickFileNameWithoutExtension(includeLevel2);
			return CreateStore(tableName, storageLevel);
		}

		public ITransaction CreateTransaction()
		{
			// The transaction runs on its own connection built from the shared one, and chunk
			// stores use that connection when they are given this transaction.
			var transaction = new SQLiteConnection(connection).BeginTransaction();
			return new ChunkStoreTransaction<SQLiteTransaction>(transaction);
		}

		public void Dispose()
		{
			connection.Dispose();
		}

		private static string GetDbFilePath(string dbFolderPath, string symbol)
		{
			// Escaping turns characters that file names cannot hold into percent codes, so
			// 'EUR/USD' becomes 'EUR%2FUSD.db', and ListSymbols unescapes it back.
			var escapedSymbol = Uri.EscapeDataString(symbol);
			var dbFileNameWithExtension = escapedSymbol + DbFileExtension;
			var dbFilePath = Path.Combine(dbFolderPath, dbFileNameWithExtension);
			return dbFilePath;
		}

		private IFileChunkStore CreateStore(string tableName, TimeInterval storageInterval)
		{
			// Each chunk store gets a factory so it can open a fresh connection for each command
			// run outside a transaction.
			return new SQLiteChunkStore(symbol, () => new SQLiteConnection(connection), tableName, storageInterval, monitoringService);
		}
	}
}
