/*
 * Exposes a folder of per-symbol SQLite databases as a history store by passing each call, with
 * the folder path, to SQLiteSymbolHistoryStore. The folder is created at construction, and
 * Directory.CreateDirectory does nothing if it already exists.
 */
using System;
using System.IO;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using ZalraVo.Common.Time;
using ZalraVo.Server.Monitoring;
using ZalraVo.Server.QuoteHistory.Engine;

namespace ZalraVo.Server.QuoteHistory.Store.SQLite
{
	public class SQLiteHistoryStore : IHistoryStore, IDisposable
	{
		private readonly string path;
		private readonly IMonitoringService monitoringService;

		public SQLiteHistoryStore(string folderPath, IMonitoringService monitoringService)
		{
			Directory.CreateDirectory(folderPath);
			this.path = folderPath;
			this.monitoringService = monitoringService;
		}

		public string[] ListSymbols()
		{
			return SQLiteSymbolHistoryStore.ListSymbols(path);
		}

		public ISymbolHistoryStore CreateSymbolHistoryStore(string symbol)
		{
			// Each call returns a new store with its own open connection to the symbol's file,
			// creating that file if it is missing.
			return new SQLiteSymbolHistoryStore(path, symbol, monitoringService);
		}

		public bool DeleteSymbolHistoryStore(string symbol)
		{
			return SQLiteSymbolHistoryStore.Delete(path, symbol);
		}

		public void RenameSymbolHistoryStore(string oldSymbol, string newSymbol)
		{
			SQLiteSymbolHistoryStore.Rename(path, oldSymbol, newSymbol);
		}

		public void Dispose()
		{
		}
	}
}
