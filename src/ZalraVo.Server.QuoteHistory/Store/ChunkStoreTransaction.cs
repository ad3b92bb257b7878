/*
 * Wraps an inner transaction and lets file chunk stores enlist with their own state and hooks that
 * run around its commit. Commit calls each before-commit action, then the inner Commit, then each
 * after-commit action, and finally signals WhenCommitted.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ZalraVo.Server.QuoteHistory.Store
{
	public class ChunkStoreTransaction<TInnerTransaction> : ITransaction
	{
		/// <summary>
		/// Held as dynamic, so Commit and Rollback bind at runtime to whatever the inner type
		/// provides.
		/// </summary>
		private readonly dynamic innerTransaction;
		private readonly Dictionary<IFileChunkStore, StoreEnlistment> enlistedStores;
		/// <summary>
		/// An AsyncSubject publishes only on completion, so subscribers get the commit signal when
		/// Dispose runs; disposing without a commit completes it with no value.
		/// </summary>
		private readonly AsyncSubject<Unit> whenCommitted;

		public ChunkStoreTransaction(TInnerTransaction innerTransaction)
		{
			this.innerTransaction = innerTransaction;

			enlistedStores = new Dictionary<IFileChunkStore, StoreEnlistment>();
			whenCommitted = new AsyncSubject<Unit>();
		}

		public TInnerTransaction InnerTransaction
		{
			get { return innerTransaction; }
		}

		public class StoreEnlistment
		{
			public int Version;
			public SortedList<ChunkId, Crc32Hash> Metadata;

			public Action<ChunkStoreTransaction<TInnerTransaction>> BeforeCommitAction;

			public Action<ChunkStoreTransaction<TInnerTransaction>> AfterCommitAction;
		}

		public void Dispose()
		{
			whenCommitted.OnCompleted();
			if (innerTransaction is IDisposable)
				((IDisposable) innerTransaction).Dispose();
		}

		public void Commit()
		{
			foreach (var storeEnlistment in enlistedStores)
			{
				var enlistment = storeEnlistment.Value;
				// If a before-commit action throws, the inner commit does not run.
				if (enlistment.BeforeCommitAction != null)
					enlistment.BeforeCommitAction(this);
			}
			innerTransaction.Commit();

			foreach (var storeEnlistmentPair in enlistedStores)
			{
				var enlistment = storeEnlistmentPair.Value;
				if (enlistment.AfterCommitAction != null)
					enlistment.AfterCommitAction(this);
			}

			whenCommitted.OnNext(Unit.Default);
		}

		public void Rollback()
		{
			// Rollback runs no enlistment actions and sends nothing to WhenCommitted.
			innerTransaction.Rollback();
		}

		public IObservable<Unit> WhenCommitted
		{
			get { return whenCommitted.AsObservable(); }
		}

		public IDictionary<IFileChunkStore, StoreEnlistment> EnlistedStores
		{
			get { return enlistedStores; }
		}
	}
}
