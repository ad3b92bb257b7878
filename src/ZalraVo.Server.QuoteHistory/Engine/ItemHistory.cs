/*
 * Keeps a per-symbol history of time-stamped items built from ticks, stored as chunks keyed by
 * period and part number. Ticks enter through Append into a current chain builder. When the
 * builder reports a new part or period, its finished snapshot moves into a sorted flush queue, a
 * new builder starts, and the meta file snapshot is rebuilt. Flush writes queued chains to the
 * file chunk store and drops them from the queue once the write is committed. Synchronization
 * compares per-period chunk descriptors from the current chain, the queue and the stored files
 * with a remote source's metadata, and rewrites each period that differs inside a transaction.
 * Where both caller-supplied locks are needed, flushLock is taken before appendLock, and syncLock
 * serializes full synchronizations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using ZalraVo.BusinessObjects;
using ZalraVo.Common;
using ZalraVo.Common.Business;
using ZalraVo.Common.Collections;
using ZalraVo.Common.Threading;
using ZalraVo.Server.QuoteHistory.Caching;
using ZalraVo.Server.QuoteHistory.Collections;
using ZalraVo.Server.QuoteHistory.Serialization;
using ZalraVo.Server.QuoteHistory.Store;
using ZalraVo.Server.Monitoring;

namespace ZalraVo.Server.QuoteHistory.Engine
{
	/// <summary>
	/// Subclasses supply item creation, state snapshots, same-period merging and remote loading;
	/// the base class owns the chunk bookkeeping. The flush queue is ordered by ChunkId and holds
	/// completed chains not yet written. lastChunkHash is non-null only while the current chain is
	/// known to match a stored or remote hash.
	/// </summary>
	public abstract class ItemHistory<TItem, TState, TList> : IDisposable
		where TItem : ITimeStamped
		where TState : HistoryState<TItem>
		where TList : IList<TItem>, new()
	{
		public const string HistoryFileNameExtension = "zip";

		private readonly string symbol;
        private readonly ILogger logger;
		private readonly ZipSerializer<TItem, TList> chunkSerializer;
		private readonly MetaFileSerializer metaFileSerializer;

		private readonly Periodicity periodicity;
        private readonly Func<ChunkId, IList<TItem>, IChainChunkBuilder<TItem>> chainBuilderFactory;

		private readonly IFileChunkStore fileChunkStore;
		private readonly IChunkStore<FileChunk> cachedFileChunkStore;
		private readonly IChunkStore<ChainChunk<TItem>> cachedChainStore;

		private readonly SortedList<ChunkId, ChainChunk<TItem>> flushQueue;
		private readonly Subject<TickValue> onTickAppended;
		private readonly Func<ITransaction> transactionFactory;

		private TItem firstItem;
		private FeedTickId? lastTickId;
		private FeedTickId? startAppendId;
		private Crc32Hash? lastChunkHash;
		private IChainChunkBuilder<TItem> currentChainBuilder;

		private volatile MetaFile<TItem, TList> metaFile;
		private List<FileChunkDescriptor> lastLoadedSyncMetadata;

		// locks for internal structures access synchronization
		private readonly ReaderWriterLockSlim appendLock;
		private readonly ReaderWriterLockSlim flushLock;
		private readonly object syncLock;

		protected ItemHistory(string symbol, Periodicity periodicity, IFileChunkStore fileChunkStore, IFormatter<TItem> formatter,
			FeedTickId? lastTickId, ICache cache, bool cacheFiles, Func<ITransaction> transactionFactory,
			Func<ChunkId, IList<TItem>, IChainChunkBuilder<TItem>> chainBuilderFactory,
			ReaderWriterLockSlim appendLock, ReaderWriterLockSlim flushLock, IMonitoringService monitoringService)
		{
			this.symbol = symbol;
			this.periodicity = periodicity;
			this.fileChunkStore = fileChunkStore;
			this.lastTickId = lastTickId;
			this.transactionFactory = transactionFactory;
			this.chainBuilderFactory = chainBuilderFactory;
			// Both locks come from the caller and are shared with it. Where both are held
			// together, flushLock is acquired first.
			this.appendLock = appendLock;
			this.flushLock = flushLock;
			// Private to this instance; only the full Synchronize takes it.
			this.syncLock = new object();

			var chunkName = fileChunkStore.ChunkName;
			// Both serializers take the store's chunk name, and the meta file serializer also
			// takes the storage level that sets period granularity.
			this.chunkSerializer = new ZipSerializer<TItem, TList>(formatter, chunkName);
			this.metaFileSerializer = new MetaFileSerializer(chunkName, this.fileChunkStore.StorageLevel);

			var historyName = symbol + " " + fileChunkStore.ChunkName;

			// With cacheFiles, file chunk reads go through a cache wrapper; otherwise they go
			// straight to the store.
			if (cacheFiles)
			{
				var historyFileCache = cache.CreateWrapper(historyName + " file");
			    this.cachedFileChunkStore = new CachedChunkStore<FileChunk>(historyFileCache, this.fileChunkStore);
			}
			else
			{
			    this.cachedFileChunkStore = fileChunkStore;
			}

            var historyCache = cache.CreateWrapper(historyName);
		    // The chain store reads through whichever file store was chosen above, so its own
		    // chain cache stacks on top of any file cache.
		    var chainStore = new ChainStore<TItem, TList>(cachedFileChunkStore, formatter, chunkName, false);
            this.cachedChainStore = new CachedChunkStore<ChainChunk<TItem>>(historyCache, chainStore);

            this.flushQueue = new SortedList<ChunkId, ChainChunk<TItem>>();
            this.onTickAppended = new Subject<TickValue>();

		    this.logger = monitoringService.GetLogger<ItemHistory<TItem, TState, TList>>();

		    this.logger.Debug(()=> historyName + " Initializing history...");

		    // On an empty store, firstItem stays default, and currentChainBuilder and metaFile
		    // stay null until the first Append or sync creates a chain.
		    if (!this.cachedChainStore.Empty())
			{
				var minId = cachedChainStore.MinId();
				// The first item of the earliest stored chain is the lower bound later reported as
				// AvailableFrom.
				var firstChain = LoadChain(minId, cachedChainStore, historyName);
				this.firstItem = firstChain.Items.First();

				var maxId = cachedChainStore.MaxId();
				var lastChain = LoadChain(maxId, cachedChainStore, historyName);
				// The newest stored chain is reopened as the current builder, so new ticks extend
				// it instead of opening a new chunk.
				this.currentChainBuilder = chainBuilderFactory(lastChain.Id, lastChain.Items);

				var savedChunks = this.fileChunkStore.GetMetadata();
				// The meta file starts with an empty in-memory queue and the reopened chain's id
				// as current.
				this.metaFile = new MetaFile<TItem, TList>(savedChunks, Array<ChainChunk<TItem>>.Empty, maxId, metaFileSerializer, chunkSerializer);
                // The reopened chain matches the stored hash for maxId until the next Append,
                // which clears it.
                this.lastChunkHash = savedChunks[maxId];
			}
		}

		public string Symbol { get { return this.symbol; } }
		public MetaFileSerializer MetaFileSerializer { get { return this.metaFileSerializer; } }
        
		public void Append(TickValue tick)
		{
			AppendResult appendResult;

			try
			{
				// With no builder the history is empty, so the first tick is treated as the start
				// of a new period.
				appendResult = currentChainBuilder != null ? currentChainBuilder.Append(tick) : AppendResult.NewPeriod;
			}
			catch (OutOfMemoryException ex)
			{
			    // The tick is logged and rethrown before any field is changed.
			    logger.Debug(()=> this.symbol + " " + this.fileChunkStore.ChunkName + " history appending failed.", ex);
                throw;
			}

			// Success means the builder absorbed the tick. Any other result opens a new chunk
			// whose first item is built from this tick.
			if (appendResult != AppendResult.Success)
			{
				var item = CreateItem(tick);
				ChunkId newChunkId;

				// we need not a next period but only a new part of chunk in the same period
				if (appendResult == AppendResult.NewPart)
				{
					var prevChunkId = currentChainBuilder.ChunkId;
					// NewPart only arises from an existing builder, because a null builder yields
					// NewPeriod. For example, part 3 of a period is followed by part 4 of the same
					// period.
					newChunkId = new ChunkId(prevChunkId.Period, (byte) (prevChunkId.PartNumber + 1));
				}
				else
				{
					// A new period starts at part 0 of the period containing the item's time at
					// this store's level.
					var newPeriod = ChunkPeriod.Create(item.Time, this.fileChunkStore.StorageLevel);
					newChunkId = new ChunkId(newPeriod, 0);
				}

				// important that we store item before this
				if (currentChainBuilder == null)
					this.firstItem = item;
				else
				{
					// The indexer replaces any queued chain with the same id instead of throwing.
					var fullChain = currentChainBuilder.GetSnapshot(true);
					flushQueue[fullChain.Id] = fullChain;
				}

				currentChainBuilder = chainBuilderFactory(newChunkId, new[] { item });
				// Rebuilt so QueryMetaFile shows the new chunk boundary.
				UpdateMetaFile();
			}

			// Marks the first tick appended since the last reset by StopAppend or sync.
			// CheckSyncRequired uses it to judge whether live appends already cover a period.
			if (!startAppendId.HasValue)
				startAppendId = tick.Id;
			// Any append changes the current chain, so its previously known hash no longer
			// applies.
			lastChunkHash = null;
			lastTickId = tick.Id;
			// Subscribers are notified only after all state above is updated.
			onTickAppended.OnNext(tick);
		}

		public void StopAppend()
		{
			// The caller, SymbolHistory, holds appendLock for writing, which keeps the reset from
			// running during an append or sync.
			startAppendId = null;
		}

		public MarketHistoryItemsReport<TItem> QueryItems(TState state, DateTime to, int maxCount)
		{
			// A null state means no history exists for this symbol.
			if (state == null)
				throw new HistoryNotFoundException();

			// A non-positive maxCount selects fromStart, and its absolute value is the item limit,
			// so -50 and 50 both take up to 50 items from opposite enumeration modes. A maxCount
			// of 0 returns nothing.
			var fromStart = maxCount <= 0;
			to = ChainChunkExtensions.AlignQueryTime(to, periodicity, fromStart);
			// The state's queued and current chains are layered over the cached store, so
			// unflushed data is visible. The state is a snapshot, so no lock is taken here.
			var chainSources = new List<ChainChunk<TItem>>(state.FlushQueue) { state.CurrentChain };
            var mulryChainStore = new AppendedChunkSource<ChainChunk<TItem>>(cachedChainStore, chainSources);
			var result = mulryChainStore.Enumerate(periodicity, fromStart, to).Take(Math.Abs(maxCount)).ToArray();

			if (!fromStart)
				Array.Reverse(result);

			// With no items, From and To both fall back to the aligned query time.
			var any = result.Any();

			return new MarketHistoryItemsReport<TItem>
			{
				Symbol = symbol,
				Items = result,
				From = any ? result.First().Time : to,
				To = any ? result.Last().Time : to,
				AvailableFrom = firstItem.Time,
				AvailableTo = state.CurrentChain.Items.Last().Time,
				LastTickId = state.LastTickId
			};
		}

		public MetaFile<TItem, TList> QueryMetaFile()
		{
			// The volatile field is replaced as a whole, so callers see a complete snapshot. It is
			// null until a chain exists.
			return metaFile;
		}

	    public bool Synchronized(IHistorySource syncSource, DateTime startTime, DateTime endTime, bool reloadMetadataCache)
	    {
	        // Read-only counterpart of Synchronize: it returns false at the first period that
	        // needs syncing and true if none does.
	        ChunkPeriod? lastLocalPeriod;
	        ChunkPeriod? lastSyncPeriod;

			// Each period below is checked under its own short read lock, so appends can run
			// between checks.
			IEnumerable<SyncPeriodDescriptor> rangeDescriptors = EnumerateSyncRangeDescriptors(syncSource, startTime, endTime, reloadMetadataCache, out lastLocalPeriod, out lastSyncPeriod);

            foreach (SyncPeriodDescriptor syncPeriod in rangeDescriptors)
			{
				bool syncRequired;

                using (appendLock.GetReadLock())
                {
                    syncRequired = CheckSyncRequired(syncPeriod, lastSyncPeriod, lastLocalPeriod);
                }

				if (syncRequired)
					return false;
			}

	        return true;
	    }

		public void Synchronize(IHistorySource syncSource, DateTime startTime, DateTime endTime, bool reloadMetadata, HistorySyncProgressCallback callback)
		{
			// Serializes full synchronizations on this instance. Synchronized does not take this
			// lock.
			lock (this.syncLock)
			{
				ChunkPeriod? lastLocalPeriod;
				ChunkPeriod? lastSyncPeriod;

				IEnumerable<SyncPeriodDescriptor> rangeDescriptors = EnumerateSyncRangeDescriptors(syncSource, startTime, endTime, reloadMetadata, out lastLocalPeriod, out lastSyncPeriod);

				this.SynchronizeRange(rangeDescriptors, lastLocalPeriod, lastSyncPeriod, syncSource, callback);
			}
		}

		private IEnumerable<SyncPeriodDescriptor> EnumerateSyncRangeDescriptors(IFileHistorySource syncSource, DateTime startTime,
			DateTime endTime, bool reloadMetadataCache, out ChunkPeriod? lastThisPeriod, out ChunkPeriod? lastSyncPeriod)
		{
			// Start and end may come in either order. Both are aligned to period starts before
			// chunk periods are derived from them.
			var order = startTime <= endTime;
			var rTime = periodicity.GetPeriodStartTime(order ? startTime : endTime);
			var wTime = periodicity.GetPeriodStartTime(order ? endTime : startTime);

			var startSyncPeriod = ChunkPeriod.Create(rTime, this.fileChunkStore.StorageLevel);
			ChunkPeriod endSyncPeriod = ChunkPeriod.Create(wTime, this.fileChunkStore.StorageLevel);

			List<FileChunkDescriptor> thisSummary;
			// Same lock order as ProcessSyncPeriod. The local summary and last local period are
			// read together so they describe one state.
			using (flushLock.GetReadLock())
			using (appendLock.GetReadLock())
			{
				thisSummary = GetFlattenedMetadata(startSyncPeriod, endSyncPeriod);
				lastThisPeriod = currentChainBuilder != null ? currentChainBuilder.ChunkId.Period : (ChunkPeriod?)null;
			}

			// The remote metadata is fetched after the locks are released.
			var thatSummary = GetSyncMetadata(syncSource, reloadMetadataCache);

            // This is the last period of the whole remote summary, not just of the requested
            // range.
            lastSyncPeriod = thatSummary.Any() ? thatSummary.Last().Id.Period : (ChunkPeriod?)null;

			// Takes remote descriptors with periods from the start through the end period, using a
			// binary search on the period-ordered list.
			var requestedSummary = thatSummary.BinaryTake(true, x => x.Id.Period, startSyncPeriod, x => x <= endSyncPeriod);

			// Consecutive descriptors are grouped by period. The outer zip pairs groups by period,
			// and a period present on only one side gets an empty list for the other.
			var thisPeriods = thisSummary.BufferUntilChanged(x => x.Id.Period);
			var thatPeriods = requestedSummary.BufferUntilChanged(x => x.Id.Period);
			var range = thatPeriods.FullOuterZip(thisPeriods, x => x.Key, x => x.Key,
				(syncData, hasSync, thisData, hasThis) =>
					new SyncPeriodDescriptor(hasSync ? syncData.Key : thisData.Key, hasSync ? syncData.Value : Array<FileChunkDescriptor>.Empty,
						hasThis ? thisData.Value : Array<FileChunkDescriptor>.Empty));
			return range;
		}


		public void Synchronize(IHistorySource syncSource, bool useSyncMetadataCache)
		{
			// Covers the whole time range the periodicity allows, with no progress callback.
			this.Synchronize(syncSource, Periodicity.MinTimeLimit, Periodicity.MaxTimeLimit, useSyncMetadataCache, null);
		}

		public void Flush(HistoryState<TItem> state, ITransaction transaction = null)
		{
			// The public flush always writes the current chain as well as the queue.
			Flush(state, true, transaction);
		}

		public void Dispose()
		{
            // Disposes the file chunk store passed to the constructor.
            fileChunkStore.Dispose();
		}

		protected void ProcessSyncPeriod(ChunkPeriod syncPeriod, IHistorySource syncSource, ChainQueryDelegate syncChainsQuery)
		{
			// A merge may produce a second pass. It runs after the locks are released and is
			// disposed in finally even if the sync fails.
			SecondPassSync secondPass = null;

			try
			{
				// order is impartant here
				using (flushLock.GetWriteLock())
				{
					// Stored chains of the period are read before the append lock is taken, and
					// GetPersistedChains takes its own read lock.
					var localChains = GetPersistedChains(syncPeriod);
					IList<ChainChunk<TItem>> chains;

					using (appendLock.GetWriteLock())
					{
						// In-memory chains are read and replaced under the append write lock, so
						// no tick can land between reading and rewriting them.
						localChains.AddRange(GetMemoryChains(syncPeriod));
						Crc32Hash crc32;
						// The delegate returns the remote chunks for the period and the hash of
						// the last remote chunk.
						var query = syncChainsQuery(out crc32);
						chains = query.Chunks;

						if (currentChainBuilder != null)
						{
							var currentChainPeriod = currentChainBuilder.ChunkId.Period;

							// Sync moves the head forward: the old current chain is queued as
							// complete and all remote chunks but the last are queued. The last
							// remote chunk becomes the current builder, keeping the remote hash
							// because its content is unchanged. startAppendId is cleared because
							// live appends no longer start inside the current chain.
							if (currentChainPeriod < syncPeriod)
							{
								flushQueue.Add(currentChainBuilder.ChunkId, currentChainBuilder.GetSnapshot(true));

								for (var i = 0; i < query.Chunks.Count - 1; i++)
								{
									var disconnectedChunk = query.Chunks[i];
									flushQueue[disconnectedChunk.Id] = disconnectedChunk;
								}

								var last = query.Chunks.Last();
								currentChainBuilder = chainBuilderFactory(last.Id, last.Items);
								lastChunkHash = crc32;
								startAppendId = null;
							}
							else if (currentChainPeriod > syncPeriod)
							{
								// Sync targets a past period. The queue is changed only if its
								// oldest entry lies at or before that period. In that case the
								// local chains of the period are removed from the queue and
								// replaced by the remote chunks.
								if (flushQueue.Any())
								{
									if (flushQueue.Keys[0].Period <= syncPeriod)
									{
										localChains.ForEach(chain => flushQueue.Remove(chain.Id));

										for (var i = 0; i < query.Chunks.Count; i++)
										{
											var chunk = query.Chunks[i];
											flushQueue[chunk.Id] = chunk;
										}
									}
								}
							}
							else
							{
								// period of incoming chunks is the same period as last current chunk
								// we have to merge memory and local chains with incoming chains as we cannot
								// delete it in synchronous way

								// remove merged rom flush queue and preserve result in localChains
								localChains.ForEach(chain => { flushQueue.Remove(chain.Id); });
								
								// Remote data is merged with the local chains by the subclass. All
								// merged chunks but the last are queued, and the last becomes the
								// current builder with an unknown hash.
								if (query.Chunks.Any())
								{
								    const int removeAtEnd = 1;
	                                chains = MergeWithCurrentPeriod(query, localChains, syncSource, out secondPass);
	    								
	                                for (var i = 0; i < chains.Count - removeAtEnd; i++)
	    							{
	    								var mergedChunk = chains[i];
	    								flushQueue[mergedChunk.Id] = mergedChunk;
	    							}

	    							var last = chains.Last();
	    							currentChainBuilder = chainBuilderFactory(last.Id, last.Items);
	    							lastChunkHash = null;
							    }
	                            else
	                            {
	                                // With no remote data for the current period, the builder
	                                // falls back to the newest queued chain, else the newest
	                                // stored chunk before the current id, else null.
	                                var lastInMemory = (ChainChunk<TItem>)null;

	                                if (flushQueue.Any())
									{
										var index = flushQueue.Count - 1;
										lastInMemory = flushQueue.Values[index];
										flushQueue.RemoveAt(index);
									}
									else
									{
										// if memory buffer is flushed then try taking last item from store
										var savedChunks = this.fileChunkStore.GetMetadata();
										// A negative index means no stored chunk precedes the
										// current id.
										var currentIdx = savedChunks.Keys.BinarySearchLastLesser(currentChainBuilder.ChunkId, id => id);

	                                    if (currentIdx >= 0)
										    lastInMemory = cachedChainStore.Read(savedChunks.Keys[currentIdx]);
									}

									currentChainBuilder = lastInMemory != null ? chainBuilderFactory(lastInMemory.Id, lastInMemory.Items) : null;
									lastChunkHash = null;
									startAppendId = null;
								}
							}
						}
						else
						{
							// current chain is empty
							var chunksCount = query.Chunks.Count - 1;

							// Empty history: all remote chunks but the last are queued, and the
							// last becomes the current builder with the remote hash.
							for (var i = 0; i < chunksCount; i++)
							{
								var disconnectedChunk = query.Chunks[i];
								flushQueue[disconnectedChunk.Id] = disconnectedChunk;
							}

							var last = query.Chunks[chunksCount];
							currentChainBuilder = chainBuilderFactory(last.Id, last.Items);
							lastChunkHash = crc32;
						}

						// Synced items before the first one, or into an empty history, move the first
						// item back, so AvailableFrom covers the synced history.
						if (chains.Count > 0 && chains[0].Items.Count > 0 && (firstItem.Time == default(DateTime) || chains[0].Items[0].Time < firstItem.Time))
							firstItem = chains[0].Items[0];

						// Rebuilt while the append write lock is still held, so the meta file
						// matches the new queue and current chain.
						UpdateMetaFile();
					}

					// Inside one transaction, every local chain of the period is deleted, the
					// resulting chains are written, and then the queue is flushed.
					using (ITransaction transaction = transactionFactory())
					{
						try
						{
							foreach (var prevChain in localChains)
								cachedChainStore.Delete(prevChain.Id, transaction);

							foreach (var chunk in chains)
							{
								var serializedChunk = chunk.Serialize<TList>(chunkSerializer, false, false);
								fileChunkStore.Write(serializedChunk, transaction);
							}
							
							TState state;
							// The snapshot is taken under a read lock. The current chain is not
							// flushed because ticks may be appended to it after this lock is
							// released.
							using (appendLock.GetReadLock())
								state = GetState();

							this.Flush(state, false, transaction); // flush current is excluded(in above lock), if new tickes arrive it will be invalid

							transaction.Commit();
						}
						catch
						{
							// Only the store writes are rolled back. The in-memory changes made
							// above stay. Queue entries stay too, because their removal waits for
							// commit.
							transaction.Rollback();
							throw;
						}
					}
				}

				// Runs after the flush lock is released, once this period's rewrite has committed.
				if (secondPass != null)
					secondPass.Execute();
			}
			finally
			{
				if (secondPass != null)
					secondPass.Dispose();
			}
		}

		protected void QueryHistoryFile(TState state, DateTime to, MarketHistoryFileReport result)
		{
			if (state == null)
				throw new HistoryNotFoundException();

			// Aligned as a backward query, and the period containing the aligned time is the
			// target.
			to = ChainChunkExtensions.AlignQueryTime(to, periodicity, false);
			var queryPeriod = ChunkPeriod.Create(to, fileChunkStore.StorageLevel);
			// If the current chain starts at or before the query time, the state's memory chains
			// are searched; otherwise only its flush queue is.
			var lastChain = state.CurrentChain.Id.Period.StartsAt <= to ? state.MemoryChains : state.FlushQueue;
			// Memory chains with periods up to the query period are serialized and layered over
			// the file store.
			var chainSources = lastChain.BinaryTake(true, x => x.Id.Period, ChunkPeriod.Min(fileChunkStore.StorageLevel), x => x <= queryPeriod);
			var unionStoreChains = chainSources.Count == 0 ? (IChunkSource<FileChunk>)cachedFileChunkStore : new AppendedChunkSource<FileChunk>(cachedFileChunkStore, chainSources.Select(x => x.Serialize<TList>(this.chunkSerializer)));

			var aggregateList = new List<FileChunk>();

			// Collection stops at a period change or after part 0, and the list is then reversed.
			// So a period enumerated as parts 2, 1, 0 is returned as files 0, 1, 2.
			foreach (FileChunk fileChunk in unionStoreChains.Enumerate(false, queryPeriod))
			{
				if (aggregateList.Count != 0 && aggregateList[0].Id.Period != fileChunk.Id.Period)
					break;

				aggregateList.Add(fileChunk);
				if (fileChunk.Id.PartNumber == 0)
					break;
			}

			aggregateList.Reverse();

			var last = state.CurrentChain.Items.Last();
			result.Files = aggregateList.Select(x => new MarketHistoryFile { FileBytes = x.Content, FileHash = x.Hash.ToString() }).ToArray();

			// From and To stay unset when no file was found.
			if (result.Files.Length > 0)
			{
				result.From = aggregateList[0].Id.Period.StartsAt;
				result.To = aggregateList[0].Id.Period.EndsAt;
			}

			// The availability range always comes from the state, even when no files match.
			result.AvailableFrom = state.FirstItem.Time;
			result.AvailableTo = last.Time;
			result.LastTickId = state.LastTickId;
		}

		public abstract TState GetState();

		protected Periodicity Periodicity { get { return periodicity; } }
		protected ZipSerializer<TItem, TList> Serializer { get { return this.chunkSerializer; } }

		protected IChainChunkBuilder<TItem> CurrentChainBuilder { get { return this.currentChainBuilder; } }
		protected SortedList<ChunkId, ChainChunk<TItem>> FlushQueue { get { return this.flushQueue; } }
        protected IChunkStore<FileChunk> FileChunkStore { get { return this.fileChunkStore; } }

        protected TItem FirstItem { get { return firstItem; } }
		protected FeedTickId? LastTickId { get { return lastTickId; } set { lastTickId = value; } }
		protected FeedTickId? StartAppendId { get { return startAppendId; } set { startAppendId = value; } }
		protected IObservable<TickValue> OnTickAppended { get { return this.onTickAppended; } }

		protected abstract IList<ChainChunk<TItem>> MergeWithCurrentPeriod(PeriodQueryResult<ChainChunk<TItem>> syncChains, List<ChainChunk<TItem>> localChains, IHistorySource syncSource, out SecondPassSync secondPass);

		protected abstract TItem CreateItem(TickValue tick);

		private void Flush(HistoryState<TItem> state, bool flushCurrent, ITransaction transaction = null)
		{
			// A null state makes the flush a no-op.
			if (state == null)
				return;
			
			// Queued chains are written in the snapshot's order. The current chain is written only
			// when flushCurrent is set.
			for (int i = 0; i < state.FlushQueue.Count; i++)
			{
				FileChunk flushChunk = state.FlushQueue[i].Serialize<TList>(chunkSerializer);
				fileChunkStore.Write(flushChunk, transaction);
			}

			if (flushCurrent)
			{
				FileChunk current = state.CurrentChain.Serialize<TList>(chunkSerializer, false);
				fileChunkStore.Write(current, transaction);
			}

			// Only ids captured in the snapshot are removed, so chains queued after the snapshot
			// stay queued.
			Action removeFlushed = () =>
			{
				using (this.appendLock.GetWriteLock())
					for (var i = state.FlushQueue.Count - 1; i >= 0; i--)
						flushQueue.Remove(state.FlushQueue[i].Id);
			};

			if (transaction != null)
			{
				// With a transaction, removal waits for commit, so after a rollback the chains
				// remain queued for a later flush.
				transaction.WhenCommitted.Subscribe(_ => removeFlushed());
			}
			else
			{
				removeFlushed();
			}
		}

		private void SynchronizeRange(IEnumerable<SyncPeriodDescriptor> rangeDescriptors, ChunkPeriod? lastThisPeriod, ChunkPeriod? lastSyncPeriod, IHistorySource syncSource, HistorySyncProgressCallback callback)
		{
			// The descriptors are materialized so the total count is known for progress reports.
			var descriptorsArray = rangeDescriptors.ToArray();

			for (int processed = 0; processed < descriptorsArray.Length; processed++)
			{
				var descriptor = descriptorsArray[processed];
				var syncRequired = false;

				// The check needs only a read lock. ProcessSyncPeriod then takes the write locks
				// itself.
				using (this.appendLock.GetReadLock())
				{
					syncRequired = CheckSyncRequired(descriptor, lastSyncPeriod, lastThisPeriod);
				}

				if (syncRequired)
					this.ProcessSyncPeriod(descriptor.Period, syncSource);

				if (callback != null)
				{
					// Progress reports the index, the total, the first period's start and the span
					// to the current period's end. For daily periods, after the second of three
					// the span is two days. It is reported for skipped periods too.
					var timeStart = descriptorsArray[0].Period.StartsAt;
					var timeCurrent = descriptorsArray[processed].Period.EndsAt;

					callback(processed, descriptorsArray.Length, timeStart, timeCurrent - timeStart);
				}
			}
		}

		private void ProcessSyncPeriod(ChunkPeriod period, IHistorySource syncSource)
		{
			Crc32Hash crc32;
			// Remote chains are loaded before any lock is taken, and the delegate hands back the
			// preloaded result and hash.
			var query = this.LoadPeriodChains(syncSource, period, out crc32);

			this.ProcessSyncPeriod(period, syncSource, (out Crc32Hash hash) => { hash = crc32; return query; });
		}

		private bool CheckSyncRequired(SyncPeriodDescriptor syncPeriod, ChunkPeriod? lastSyncPeriod, ChunkPeriod? lastLocalPeriod)
		{
			// Without both last periods, only the plain descriptor comparison at the end applies.
			if (lastLocalPeriod.HasValue && lastSyncPeriod.HasValue)
			{
				var chunkPeriod = syncPeriod.Period;

				if (lastLocalPeriod != null && chunkPeriod == (ChunkPeriod)lastLocalPeriod)
				{
					// if we sync last period continue from last hash and last sync chunk
					// may be it is unneccesary sync, incoming hashes should be equal
					if (lastLocalPeriod == lastSyncPeriod)
					{
						// Both sides end in this period. Sync is skipped only when live appends
						// started at or before the period's start. For example, appends that
						// started mid-period still require a sync.
						var result = startAppendId != null &&
									 startAppendId <= new FeedTickId(Periodicity.GetPeriodStartTime(syncPeriod.Period.StartsAt));
						return !result;
					}

					// lastThisPeriod is greater than lastSyncPeriod
					// this case is very rare, it is possible when appending finished 
					// at end of previous period
					if (lastLocalPeriod > lastSyncPeriod)
						return false;

					// With a known current hash, the descriptors before the last must match
					// exactly and the last remote hash must equal the current chain's hash.
					// Differing counts or an empty list force a sync. A null hash falls through to
					// the plain comparison.
					if (lastChunkHash != null)
					{
						var count = syncPeriod.SyncSource.Count;

						if (count != syncPeriod.SyncTarget.Count || count < 1) // something was synced previousely
							return true;

						var last = count - 1;
						var result = syncPeriod.SyncSource.Take(last).SequenceEqual(syncPeriod.SyncTarget.Take(last)) && lastChunkHash.Value == syncPeriod.SyncSource[last].Hash;
						return !result;
					}
				}
				else
				{
					// do not sync if period is the same and data range is already synced
					if (chunkPeriod == lastSyncPeriod && lastSyncPeriod < lastLocalPeriod && startAppendId != null)
					{
						// Appends that started at or before the start of the remote's last period
						// already cover it locally.
						if (startAppendId.Value.Time <= lastSyncPeriod.Value.StartsAt)
							return false;
					}
				}
			}

			// Descriptors are compared element by element, with their order mattering.
			return !syncPeriod.SyncSource.SequenceEqual(syncPeriod.SyncTarget);
		}

		private List<FileChunkDescriptor> GetFlattenedMetadata(ChunkPeriod firstPeriod, ChunkPeriod lastPeriod)
		{
			// Descriptors are gathered newest first, then reversed. Each source lowers the
			// exclusive endId, so the current chain, queued chains and stored chunks never
			// overlap.
			var chunkList = new List<FileChunkDescriptor>();
			// The exclusive end is part 0 of the next period, so every part of lastPeriod is
			// included.
			var endId = new ChunkId(lastPeriod.NextPeriod, 0);
			var beginId = new ChunkId(firstPeriod, 0);

			if (beginId >= endId)
				return chunkList;

			if (currentChainBuilder != null)
			{
				var currentId = currentChainBuilder.ChunkId;

				if (currentId < beginId)
					return chunkList;

				if (currentId < endId) // current is the part of end id and the last chunk in history
				{
					// The default hash stands in when the current chain's hash is unknown.
					chunkList.Add(new FileChunkDescriptor(currentId, lastChunkHash ?? default(Crc32Hash)));
					endId = currentId;
				}
			}

			if (beginId >= endId)
				return chunkList;

			int beginIdx, endIdx;
			IList<ChunkId> keys = this.flushQueue.Keys;
			IList<ChainChunk<TItem>> items = flushQueue.Values;

			// Each queued chain is serialized here to obtain its hash.
			if (keys.BinaryGetIndexRange(x => x, beginId, x => x < endId, out beginIdx, out endIdx))
			{
				for (var i = endIdx - 1; i >= beginIdx; i--)
					chunkList.Add(new FileChunkDescriptor(keys[i], items[i].Serialize(Serializer).Hash));

				// Stored chunks are taken only below the oldest queued id in range.
				endId = keys[beginIdx];
			}

			if (beginId >= endId)
			{
				chunkList.Reverse();
				return chunkList;
			}
			
			// Stored hashes come straight from the store metadata without reading chunk contents.
			var savedChunks = this.fileChunkStore.GetMetadata();
			IList<ChunkId> savedKeys = savedChunks.Keys;
			IList<Crc32Hash> savedHashes = savedChunks.Values;

			if (savedKeys.BinaryGetIndexRange(x => x, beginId, x => x < endId, out beginIdx, out endIdx))
			{
				for (var i = endIdx - 1; i >= beginIdx; i--)
					chunkList.Add(new FileChunkDescriptor(savedKeys[i], savedHashes[i]));
			}

			chunkList.Reverse();
			return chunkList;
		}

		private List<FileChunkDescriptor> GetSyncMetadata(IFileHistorySource syncSource, bool skipCache)
		{
			// The remote summary is cached per instance and reused by later checks and syncs
			// unless skipCache is set.
			if (skipCache || this.lastLoadedSyncMetadata == null)
			{
				var metadata = this.LoadSyncMetadata(syncSource);
				// A report without file bytes is treated as an empty remote history.
				this.lastLoadedSyncMetadata = metadata.FileBytes != null ? this.metaFileSerializer.Deserialize(metadata.FileBytes) : new List<FileChunkDescriptor>(0);
			}

			return this.lastLoadedSyncMetadata;
		}

		private void UpdateMetaFile()
		{
			// Combines the stored metadata, a copy of the queue and the current chain id into a
			// new object, so readers never see a half-built meta file.
			metaFile = new MetaFile<TItem, TList>(fileChunkStore.GetMetadata(), flushQueue.Values.ToArray(), currentChainBuilder.ChunkId, metaFileSerializer, chunkSerializer);
		}

		protected abstract MarketHistoryMetaFileReport LoadSyncMetadata(IFileHistorySource syncSource);
		protected abstract PeriodQueryResult<ChainChunk<TItem>> LoadPeriodChains(IFileHistorySource syncSource, ChunkPeriod period, out Crc32Hash lastSourceChunkHash);

		private List<ChainChunk<TItem>> GetPersistedChains(ChunkPeriod period)
		{
			// Returns stored chains of the period older than the oldest in-memory chunk. For
			// example, stored parts 0 and 1 with the queue starting at part 2 return parts 0 and
			// 1.
			var result = new List<ChainChunk<TItem>>();

			ChunkId endChunkId;
			using (this.appendLock.GetReadLock())
			{
				if (flushQueue.Any())
					endChunkId = flushQueue.First().Key;
				else if (currentChainBuilder != null)
					endChunkId = currentChainBuilder.ChunkId;
				else
					return result;
			}

			// The end is capped at the next period's start, so chains of later periods are never
			// read.
			endChunkId = ComparerExtensions.Min(Comparer<ChunkId>.Default, endChunkId, new ChunkId(period.NextPeriod, 0));
			var startChunkId = new ChunkId(period, 0);

			if (startChunkId >= endChunkId)
				return result;

			// Each selected id is read through the chain cache.
			var list = cachedChainStore.Ids
				.BinaryTake(true, chunkId => chunkId, new ChunkId(period, 0), chunkId => chunkId < endChunkId)
				.Select(chunkId => cachedChainStore.Read(chunkId))
				.ToList();

			return list;
		}

		private List<ChainChunk<TItem>> GetMemoryChains(ChunkPeriod period)
		{
			// No builder means nothing is in memory.
			if (currentChainBuilder == null)
				return new List<ChainChunk<TItem>>();

			// Queued chains whose ids fall between part 0 and part 255 of the period are selected.
			List<ChainChunk<TItem>> chains = flushQueue.Values
				.BinaryTake(true, chain => chain.Id, new ChunkId(period, 0), chunkId => chunkId <= new ChunkId(period, byte.MaxValue))
				.ToList();

			// The current chain's snapshot is included only if it belongs to this period.
			if (currentChainBuilder.ChunkId.Period == period)
				chains.Add(currentChainBuilder.GetSnapshot(true));

			return chains;
		}

	    protected delegate PeriodQueryResult<ChainChunk<TItem>> ChainQueryDelegate(out Crc32Hash lastChunkHash);
	    private static ChainChunk<TItem> LoadChain(ChunkId id, IChunkSource<ChainChunk<TItem>> chainSource, string uniqueKey)
	    {
	        // A missing chain throws an ApplicationException naming the history and id, so the
	        // constructor fails instead of using a null chain.
	        var chain = chainSource.Read(id);
	        if (chain == null)
	            throw new ApplicationException(string.Format("Unable to load data chunk {0} {1}", uniqueKey, id));
	        return chain;
	    }
	}
}
