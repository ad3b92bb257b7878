/*
 * Keeps one symbol's quote history: a plain tick history, an optional level2 tick history, and an
 * Ask and a Bid bar history for each configured periodicity, all fed by one Append call. Appends
 * run under the write side of appendLock and bump a version counter. Queries hold flushLock for
 * reading and take appendLock for reading only while snapshotting a history's state. Flush holds
 * flushLock for writing, snapshots every history under appendLock, then writes all snapshots in
 * one store transaction. Wherever both locks are held, flushLock is taken first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using ZalraVo.Common.Time;
using ZalraVo.Common.Threading;
using ZalraVo.Server.Monitoring;
using ZalraVo.Server.QuoteHistory.Caching;
using ZalraVo.Server.QuoteHistory.Serialization;
using ZalraVo.Server.QuoteHistory.Store;

namespace ZalraVo.Server.QuoteHistory.Engine
{
	public class SymbolHistory : IDisposable
	{
		/// <summary>
		/// short.MaxValue, 32767 items, is the chunk size limit passed to every tick and bar
		/// history built here.
		/// </summary>
		public const short MaxCountPerChunk = short.MaxValue;

		private readonly string symbol;
		private readonly ISymbolHistoryStore symbolHistoryStore;
		private readonly ILogger logger;

		/// <summary>
		/// Guards lastTick, version and the in-memory state of every history; it is also passed
		/// into each history.
		/// </summary>
		private readonly ReaderWriterLockSlim appendLock;
		/// <summary>
		/// Its write side is held only by Flush, so a query holding the read side never sees a
		/// state snapshot that a flush is writing.
		/// </summary>
		private readonly ReaderWriterLockSlim flushLock;

		private readonly TickHistory tickHistory;
		private readonly TickHistory tickLevel2History;

		private readonly Dictionary<Periodicity, Dictionary<FxPriceType, BarHistory>> barHistoriesByPeriodicity;
		private readonly BarHistory[] barHistories;

		// Append
		private TickValue lastTick; // locked by appendLock
		/// <summary>
		/// Incremented once per Append and compared with flushVersion to tell whether anything is
		/// left to write.
		/// </summary>
		private uint version; // locked by appendLock

		// Flush
		private uint flushVersion; // locked by flushLock

		/// <summary>
		/// Both tick stores use a day storage interval, while each bar store uses the interval
		/// configured for its periodicity.
		/// </summary>
		public SymbolHistory(string symbol, IDictionary<Periodicity, TimeInterval> storageIntervalByPeriodicity, ISymbolHistoryStore symbolHistoryStore,
			bool saveTickLevel2History, ICache cache, bool cacheFiles, IMonitoringService monitoringService)
		{
			logger = monitoringService.GetLogger<SymbolHistory>();

			this.symbol = symbol;
			this.symbolHistoryStore = symbolHistoryStore;

			appendLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
			flushLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

			tickHistory = new TickHistory(symbol, symbolHistoryStore.CreateTickStore(false, TimeInterval.Day), false, FeedTickFormatter.Instance, MaxCountPerChunk, cache, cacheFiles, symbolHistoryStore.CreateTransaction, appendLock, flushLock, monitoringService);
			tickLevel2History = saveTickLevel2History ? new TickHistory(symbol, symbolHistoryStore.CreateTickStore(true, TimeInterval.Day), true, FeedTickLevel2Formatter.Instance, MaxCountPerChunk, cache, cacheFiles, symbolHistoryStore.CreateTransaction, appendLock, flushLock, monitoringService) : null;

			lastTick = GetLastTick(tickHistory, tickLevel2History);
			// A default TickValue means there is no stored tick, and it becomes a null id for the
			// histories.
			var lastTickId = lastTick == default(TickValue) ? (FeedTickId?)null : lastTick.Id;

			// Every history, level2 and bars included, is seeded with the same last tick id, taken
			// from the newer of the two tick histories.
			tickHistory.InitLastTickId(lastTickId);
			if (tickLevel2History != null)
			{
				tickLevel2History.InitLastTickId(lastTickId);
			}

			// Two bar histories, Ask and Bid, are built per periodicity, so two periodicities give
			// four BarHistory objects, each with its own store.
			barHistoriesByPeriodicity = storageIntervalByPeriodicity.ToDictionary(periodicity => periodicity.Key, periodicity => new[] { FxPriceType.Ask, FxPriceType.Bid }.ToDictionary(type => type, type => new BarHistory(symbol, periodicity.Key, type, symbolHistoryStore.CreateBarStore(periodicity.Key, type, periodicity.Value), lastTickId, MaxCountPerChunk, cache, cacheFiles, symbolHistoryStore.CreateTransaction, appendLock, flushLock, monitoringService)));
			// Append, StopAppend and Flush loop over this flat array, and Flush pairs barStates[i]
			// with barHistories[i], so this order must stay fixed.
			barHistories = barHistoriesByPeriodicity.Values.SelectMany(x => x.Values).ToArray();
		}

		public string Symbol => symbol;

		public void Append(FeedTick tick)
		{
			using (var writeLock = appendLock.GetWriteLock())
			{
				// The plain history gets the value built with false; the value built with true
				// goes to the level2 and bar histories and is kept as lastTick, so GetLastTick can
				// return its Level2 data.
				tickHistory.Append(tick.GetValue(false));
				lastTick = tick.GetValue(true);

				if (tickLevel2History != null)
				{
					tickLevel2History.Append(lastTick);
				}

				foreach (var barHistory in barHistories)
				{
					barHistory.Append(lastTick);
				}

				// Marks unflushed data; Flush compares this counter with flushVersion.
				version++;
			}
		}

		public void StopAppend()
		{
			using (var writeLock = appendLock.GetWriteLock())
			{
				tickHistory.StopAppend();
				if (tickLevel2History != null)
				{
					tickLevel2History.StopAppend();
				}

				foreach (var barHistory in barHistories)
				{
					barHistory.StopAppend();
				}
			}
		}

		/// <summary>
		/// The tick index orders ticks that share a timestamp. With a last tick at 10:00:00.000 and
		/// index 2, a tick at the same time gets index 3, a later time gets index 0, and an earlier
		/// time throws. An index past 255 makes Convert.ToByte throw OverflowException.
		/// </summary>
		public FeedTickId GetNextTickIdForAppending(DateTime tickTime)
		{
			TickValue lastTick;
			using (var lockWrapper = appendLock.GetReadLock())
			{
				lastTick = this.lastTick;
			}

			if (lastTick != default(TickValue))
			{
				var lastTickTime = lastTick.Time;
				if (lastTickTime == tickTime)
				{
					return new FeedTickId(tickTime, Convert.ToByte(lastTick.Id.Index + 1));
				}
				else if (tickTime < lastTickTime)
				{
					throw new ArgumentOutOfRangeException("tickTime", "Appended tick time " + tickTime.ToString("yyyy.MM.dd HH:mm:ss.fff") + " is lesser than last tick time " + lastTickTime.ToString("yyyy.MM.dd HH:mm:ss.fff") + ".");
				}
			}

			return new FeedTickId(tickTime, 0);
		}

		/// <summary>
		/// An unknown periodicity or price type throws KeyNotFoundException from the dictionary
		/// lookup.
		/// </summary>
		public MarketHistoryItemsReport<HistoryBar> QueryBarHistory(DateTime to, int maxBars, Periodicity periodicity, FxPriceType quoteType)
		{
			BarHistoryState state;
			MarketHistoryItemsReport<HistoryBar> result;
			using (var lockWrapper = flushLock.GetReadLock())
			{
				var history = barHistoriesByPeriodicity[periodicity][quoteType];
				// The snapshot and the query both sit inside the flushLock read section, so Flush
				// cannot run between them. Appends are blocked only while the state is copied.
				state = ThreadSafeGetState(history);
				result = history.QueryItems(state, to, maxBars);
			}

			return result;
		}

		/// <summary>
		/// Asking for level2 when it is not saved throws HistoryNotFoundException before any lock
		/// is taken.
		/// </summary>
		public MarketHistoryItemsReport<TickValue> QueryTickHistory(DateTime to, int maxTicks, bool includeLevel2)
		{
			ThrowIfUnsupportedLevel2HistoryRequested(includeLevel2);

			TickHistory history;
			HistoryState<TickValue> state;
			MarketHistoryItemsReport<TickValue> result;
			using (var lockWrapper = flushLock.GetReadLock())
			{
				history = includeLevel2 ? tickLevel2History : tickHistory;
				state = ThreadSafeGetState(history);
				result = history.QueryItems(state, to, maxTicks);
			}

			return result;
		}

		public MarketBarHistoryFileReport QueryBarHistoryFile(DateTime to, Periodicity periodicity, FxPriceType quoteType)
		{
			BarHistoryState state;
			MarketBarHistoryFileReport result;
			using (var lockWrapper = flushLock.GetReadLock())
			{
				var history = barHistoriesByPeriodicity[periodicity][quoteType];
				state = ThreadSafeGetState(history);
				result = history.QueryHistoryFile(state, to);
			}

			return result;
		}

		public MarketHistoryFileReport QueryTickHistoryFile(DateTime to, bool includeLevel2)
		{
			ThrowIfUnsupportedLevel2HistoryRequested(includeLevel2);

			TickHistory history;
			HistoryState<TickValue> state;
			MarketHistoryFileReport result;
			using (var lockWrapper = flushLock.GetReadLock())
			{
				history = includeLevel2 ? tickLevel2History : tickHistory;
				state = ThreadSafeGetState(history);
				result = history.QueryHistoryFile(state, to);
			}

			return result;
		}

		/// <summary>
		/// Unlike the item queries, this reads only the meta file, so no state snapshot or
		/// appendLock is needed.
		/// </summary>
		public MarketHistoryMetaFileReport QueryBarHistoryMetaFile(Periodicity periodicity, FxPriceType quoteType)
		{
			MarketHistoryMetaFileReport result;
			using (var lockWrapper = flushLock.GetReadLock())
			{
				var history = barHistoriesByPeriodicity[periodicity][quoteType];
				result = GetMetaFile(history);
			}

			return result;
		}

		public MarketHistoryMetaFileReport QueryTickHistoryMetaFile(bool includeLevel2)
		{
			ThrowIfUnsupportedLevel2HistoryRequested(includeLevel2);

			TickHistory history;
			MarketHistoryMetaFileReport result;
			using (var lockWrapper = flushLock.GetReadLock())
			{
				history = includeLevel2 ? tickLevel2History : tickHistory;
				result = GetMetaFile(history);
			}

			return result;
		}

		/// <summary>
		/// Returns null when no tick has been loaded or appended.
		/// </summary>
		public FeedTick GetLastTick()
		{
			var lastTick = default(TickValue);
			using (var lockWrapper = appendLock.GetReadLock())
			{
				lastTick = this.lastTick;
			}

			if (lastTick == default(TickValue))
			{
				return null;
			}

			return new FeedTick(symbol, lastTick.Id, lastTick.Level2);
		}

		/// <summary>
		/// No lock is taken here; the history's own Synchronized call does the comparison.
		/// </summary>
		public bool TicksAreSynchronized(IHistorySource syncSource, bool includeLevel2, DateTime startTime, DateTime endTime, bool reloadMetadata)
		{
			ThrowIfUnsupportedLevel2HistoryRequested(includeLevel2);

			TickHistory history = includeLevel2 ? tickLevel2History : tickHistory;
			return history.Synchronized(syncSource, startTime, endTime, reloadMetadata);
		}

		public bool BarsAreSynchronized(IHistorySource syncSource, Periodicity periodicity, FxPriceType priceType, DateTime startTime, DateTime endTime, bool reloadMetadata)
		{
			var history = barHistoriesByPeriodicity[periodicity][priceType];
			return history.Synchronized(syncSource, startTime, endTime, reloadMetadata);
		}

		public void Synchronize(IHistorySource syncSource, bool reloadMetadata)
		{
			// Bars are processed in descending periodicity order, with Bid before Ask, then plain
			// ticks, then level2 ticks. Each covers the whole MinTimeLimit to MaxTimeLimit range
			// and reports no progress.
			foreach (var periodicity in barHistoriesByPeriodicity.Select(x => x.Key).OrderByDescending(x => x))
			{
				SynchronizeBars(syncSource, periodicity, FxPriceType.Bid, Periodicity.MinTimeLimit, Periodicity.MaxTimeLimit, reloadMetadata, null);
				SynchronizeBars(syncSource, periodicity, FxPriceType.Ask, Periodicity.MinTimeLimit, Periodicity.MaxTimeLimit, reloadMetadata, null);
			}

			SynchronizeTicks(syncSource, false, Periodicity.MinTimeLimit, Periodicity.MaxTimeLimit, reloadMetadata, null);
			if (tickLevel2History != null)
			{
				SynchronizeTicks(syncSource, true, Periodicity.MinTimeLimit, Periodicity.MaxTimeLimit, reloadMetadata, null);
			}
		}

		public void SynchronizeTicks(IHistorySource syncSource, bool includeLevel2, DateTime startTime, DateTime endTime, bool reloadMetadata, HistorySyncProgressCallback onProgress)
		{
			ThrowIfUnsupportedLevel2HistoryRequested(includeLevel2);

			logger.Info(() => "Synchronizing " + symbol + " " + (includeLevel2 ? "ticks level2." : "ticks."));

			TickHistory history = includeLevel2 ? tickLevel2History : tickHistory;
			history.Synchronize(syncSource, startTime, endTime, reloadMetadata, onProgress);
		}

		public void SynchronizeBars(IHistorySource syncSource, Periodicity periodicity, FxPriceType priceType, DateTime startTime, DateTime endTime, bool reloadMetadata, HistorySyncProgressCallback onProgress)
		{
			logger.Info(() => "Synchronizing " + symbol + " " + periodicity + (priceType == FxPriceType.Bid ? " bids..." : " asks..."));

			var history = barHistoriesByPeriodicity[periodicity][priceType];
			history.Synchronize(syncSource, startTime, endTime, reloadMetadata, onProgress);
		}

		public void Flush()
		{
			var version = 0u;

			HistoryState<TickValue> tickState = null,
				tickLevel2State = null;
			BarHistoryState[] barStates = null;

			using (var writeLock = flushLock.GetWriteLock())
			{
				bool nothingToFlush;
				using (var lockWrapper = appendLock.GetReadLock())
				{
					// Equal counters mean no Append since the last committed flush. For example,
					// version 5 and flushVersion 5 returns at once; after two appends version is 7
					// and the data is written.
					nothingToFlush = flushVersion == this.version;
					if (!nothingToFlush)
					{
						// The version is captured together with the states, so ticks appended
						// after this snapshot leave this.version ahead and the next Flush writes
						// them.
						version = this.version;
						tickState = tickHistory.GetState();
						if (tickLevel2History != null)
						{
							tickLevel2State = tickLevel2History.GetState();
						}
						barStates = GetStates(barHistories);
					}
				}

				if (nothingToFlush)
				{
					logger.Debug(() => symbol + " Nothing to flush.");
					return;
				}

				logger.Debug(() => symbol + " Flushing history.");
				// One transaction covers every history, so all of them commit or all roll back
				// together.
				using (var transaction = symbolHistoryStore.CreateTransaction())
				{
					try
					{
						tickHistory.Flush(tickState, transaction);
						if (tickLevel2History != null)
						{
							tickLevel2History.Flush(tickLevel2State, transaction);
						}
						for (int i = 0; i < barHistories.Length; i++)
						{
							barHistories[i].Flush(barStates[i], transaction);
						}

						transaction.Commit();
						// Set only after a successful commit.
						flushVersion = version;
					}
					catch(Exception ex)
					{
						// The exception is logged and not rethrown. Because flushVersion is
						// unchanged, the next Flush call tries again.
						logger.Error(() => symbol + " History flush failed.", ex);
						transaction.Rollback();
					}
				}
			}

			logger.Debug(() => symbol + " History flush completed.");
		}

		public void Dispose()
		{
			tickHistory.Dispose();

			if (tickLevel2History != null)
			{
				tickLevel2History.Dispose();
			}

			Dispose(barHistories);

			// The store is disposed last because every history was built from stores and
			// transactions it created.
			symbolHistoryStore.Dispose();
		}

		/// <summary>
		/// A missing history or a null state both give the default "no tick" value; otherwise the
		/// result is the last item of the current chain.
		/// </summary>
		private static TickValue GetLastTickFromHistory(TickHistory history)
		{
			if(history == null)
			{
				return default(TickValue);
			}
			var state = history.GetState();
			if(state == null)
			{
				return default(TickValue);
			}
			return state.CurrentChain.Items.Last();
		}

		/// <summary>
		/// States come back in the same order as the histories, which Flush relies on when it pairs
		/// them by index.
		/// </summary>
		private static TState[] GetStates<TItem, TState, TList>(IList<ItemHistory<TItem, TState, TList>> histories)
			where TItem : ITimeStamped
			where TState : HistoryState<TItem>
			where TList : IList<TItem>, new()
		{
			var states = new TState[histories.Count];
			for (var i = 0; i < histories.Count; i++)
			{
				states[i] = histories[i].GetState();
			}

			return states;
		}

		private static void Dispose(IEnumerable<IDisposable> disposables)
		{
			foreach (var disposable in disposables)
			{
				disposable.Dispose();
			}
		}

		private static TickValue GetLastTick(TickHistory tickHistory, TickHistory tickLevel2History)
		{
			var lastTick = GetLastTickFromHistory(tickHistory);
			var lastLevel2Tick = GetLastTickFromHistory(tickLevel2History);

			if (lastTick != default(TickValue))
			{
				if (lastLevel2Tick != default(TickValue))
				{
					// When both ids are equal the level2 tick wins, since it carries the fuller
					// value.
					return lastTick.Id <= lastLevel2Tick.Id
						? lastLevel2Tick
						: lastTick;
				}
			}

			if (lastTick != default(TickValue))
				return lastTick;

			if (lastLevel2Tick != default(TickValue))
				return lastLevel2Tick;

			return default(TickValue);
		}

		/// <summary>
		/// Only level2 requests can fail here; plain tick requests always pass.
		/// </summary>
		private void ThrowIfUnsupportedLevel2HistoryRequested(bool includeLevel2)
		{
			if (includeLevel2 && tickLevel2History == null)
			{
				throw new HistoryNotFoundException();
			}
		}

		/// <summary>
		/// Holds the appendLock read side only while GetState runs, so a concurrent Append waits
		/// just for the copy.
		/// </summary>
		private TState ThreadSafeGetState<TItem, TState, TList>(ItemHistory<TItem, TState, TList> history) where TItem : ITimeStamped where TState : HistoryState<TItem> where TList : IList<TItem>, new()
		{
			TState result;
			using (var lockWrapper = appendLock.GetReadLock())
			{
				result = history.GetState();
			}

			return result;
		}

		private MarketHistoryMetaFileReport GetMetaFile<TItem, TState, TList>(ItemHistory<TItem, TState, TList> history) where TItem : ITimeStamped where TState : HistoryState<TItem> where TList : IList<TItem>, new()
		{
			var metaFile = history.QueryMetaFile();
			// A history with no meta file gives a report whose FileBytes is null.
			return new MarketHistoryMetaFileReport { FileBytes = metaFile != null ? metaFile.Content : null };
		}
	}
}
