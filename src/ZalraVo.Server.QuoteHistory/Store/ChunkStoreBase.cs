/*
 * Keeps a sorted in-memory index from chunk id to CRC32 hash and leaves the actual file reading,
 * writing and deleting to subclasses. Without a transaction, writes and deletes change that index
 * directly and bump a version counter. With a transaction, the store enlists once and records the
 * current version; the first write copies the index into the enlistment, later reads see that
 * copy, and commit swaps it in. Any access or commit that finds the version has moved since
 * enlistment throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using ZalraVo.Common.Time;
using ZalraVo.Server.Monitoring;

namespace ZalraVo.Server.QuoteHistory.Store
{
  public abstract class ChunkStoreBase<TInnerTransaction> : IFileChunkStore, IFileChunkMetadata
  {
    #region Fields

    private readonly string symbol;
    private readonly string chunkName;
    private readonly TimeInterval storageLevel;

    private readonly ILogger logger;

    /// <summary>
    /// Incremented after each change made outside a transaction and after each commit that carried
    /// index changes; enlistments are compared against it.
    /// </summary>
    private int version;

    #endregion

    protected ChunkStoreBase(string symbol, string chunkName, TimeInterval storageLevel, 
      IMonitoringService monitoringService)
    {
      this.symbol = symbol;
      this.chunkName = chunkName;
      this.storageLevel = storageLevel;

      this.logger = monitoringService.GetLogger<ChunkStoreBase<TInnerTransaction>>();
    }

    #region IChunkStore

    public TimeInterval StorageLevel
    {
      get { return storageLevel; }
    }

    public IList<ChunkId> Ids
    {
      get { return this.Metadata.Keys; }
    }

    protected abstract SortedList<ChunkId, Crc32Hash> Metadata { get; set; }

    public string ChunkName
    {
      get { return chunkName; }
    }

    public SortedList<ChunkId, Crc32Hash> GetMetadata(ITransaction transaction = null)
    {
      // A null transaction stays null through the cast; any other ITransaction implementation
      // throws InvalidCastException.
      var context = (ChunkStoreTransaction<TInnerTransaction>)transaction;
      return GetReadContextMetadata(context);
    }

    public FileChunk Read(ChunkId id, ITransaction transaction = null)
    {
      ValidateChunkId(id);

      var context = (ChunkStoreTransaction<TInnerTransaction>)transaction;

      // An id missing from the index, or from the transaction's copy of it, reads as null without
      // calling the subclass.
      var actualMetadata = GetReadContextMetadata(context);
      Crc32Hash hash;
      if (!actualMetadata.TryGetValue(id, out hash))
        return null;

      try
      {
        return Read(id, hash, context);
      }
      catch (Exception e)
      {
        // Subclass read failures are logged at debug level and reported as null, the same as a
        // missing id.
        this.logger.Debug(() => GetLogMessage(" Cannot read ", id), e);
        return null;
      }
    }

    public void Write(FileChunk file, ITransaction transaction = null)
    {
      ValidateChunkId(file.Id);

      var context = (ChunkStoreTransaction<TInnerTransaction>)transaction;
      var actualMetadata = GetWriteContextMetadata(context);

      this.logger.Debug(() => GetLogMessage(" Saving ", file.Id));
      // The index entry is set before the subclass writes the file; inside a transaction only the
      // enlistment's copy changes.
      actualMetadata[file.Id] = file.Hash;

      Write(file, context);
      CompleteChanges(context);
    }

    public void Delete(ChunkId id, ITransaction transaction = null)
    {
      var context = (ChunkStoreTransaction<TInnerTransaction>)transaction;

      var actualMetadata = GetWriteContextMetadata(context);
      // Deleting an id that is not indexed does nothing, and no storage-level check is made here.
      if (actualMetadata.Remove(id))
      {
        this.logger.Debug(() => GetLogMessage(" Deleting ", id));
        Delete(id, context);
        CompleteChanges(context);
      }
    }

    #endregion

    #region IDisposable

    public void Dispose()
    {
      Dispose(true);
    }

    /// <summary>
    /// Does nothing here; subclasses holding resources override it.
    /// </summary>
    protected virtual void Dispose(bool disposing) { }

    #endregion

    #region Protected

    protected abstract FileChunk Read(ChunkId id, Crc32Hash hash, ChunkStoreTransaction<TInnerTransaction> transaction);

    protected abstract void Write(FileChunk file, ChunkStoreTransaction<TInnerTransaction> transaction);

    protected abstract void Delete(ChunkId id, ChunkStoreTransaction<TInnerTransaction> transaction);

    protected virtual void OnCommitting(ChunkStoreTransaction<TInnerTransaction> transaction)
    { }

    #endregion

    #region Private

    private SortedList<ChunkId, Crc32Hash> GetReadContextMetadata(ChunkStoreTransaction<TInnerTransaction> transaction)
    {
      // Even a read enlists the store, which fixes the version the transaction is later checked
      // against. Until the transaction writes, the live index is returned.
      if (transaction == null) return this.Metadata;

      ChunkStoreTransaction<TInnerTransaction>.StoreEnlistment enlistment;
      if (transaction.EnlistedStores.TryGetValue(this, out enlistment))
      {
        if (enlistment.Version != this.version)
          ThrowTransactionConcurrencyException();
      }
      else
      {
        enlistment = new ChunkStoreTransaction<TInnerTransaction>.StoreEnlistment { Version = this.version };
        transaction.EnlistedStores.Add(this,enlistment);
      }
      return enlistment.Metadata ?? this.Metadata;
    }

    private SortedList<ChunkId, Crc32Hash> GetWriteContextMetadata(ChunkStoreTransaction<TInnerTransaction> transaction)
    {
      if (transaction == null) return this.Metadata;

      ChunkStoreTransaction<TInnerTransaction>.StoreEnlistment enlistment;
      if (transaction.EnlistedStores.TryGetValue(this, out enlistment))
      {
        if (enlistment.Version != this.version)
          ThrowTransactionConcurrencyException();
      }
      else
      {
        enlistment = new ChunkStoreTransaction<TInnerTransaction>.StoreEnlistment { Version = this.version };
        transaction.EnlistedStores.Add(this, enlistment);
      }

      // The copy is made once per transaction, on its first write, so its uncommitted changes are
      // not seen by callers outside that transaction.
      if (enlistment.Metadata == null)
        enlistment.Metadata = new SortedList<ChunkId, Crc32Hash>(this.Metadata);
      return enlistment.Metadata;
    }

    private void CompleteChanges(ChunkStoreTransaction<TInnerTransaction> transaction)
    {
      // Outside a transaction, bumping the version invalidates every open transaction that
      // enlisted earlier. Inside one, the commit callbacks are attached once, however many changes
      // are made.
      if (transaction == null)
        this.version++;
      else
      {
        var enlistment = transaction.EnlistedStores[this];
        if (enlistment.BeforeCommitAction == null)
          enlistment.BeforeCommitAction = OnBeforeCommit;
        if (enlistment.AfterCommitAction == null)
          enlistment.AfterCommitAction = OnAfterCommit;
      }
    }

    private void OnBeforeCommit(ChunkStoreTransaction<TInnerTransaction> transaction)
    {
      var enlistment = transaction.EnlistedStores[this];
      // The version is checked again at commit, so a change made outside the transaction after its
      // last access still makes the commit throw before OnCommitting runs.
      if (enlistment.Version != this.version)
        ThrowTransactionConcurrencyException();

      OnCommitting(transaction);
    }

    private void OnAfterCommit(ChunkStoreTransaction<TInnerTransaction> transaction)
    {
      var enlistment = transaction.EnlistedStores[this];
      // A transaction that only read leaves both the index and the version untouched.
      if (enlistment.Metadata != null)
      {
        this.Metadata = enlistment.Metadata;
        this.version++;
      }
    }

    private void ThrowTransactionConcurrencyException()
    {
      throw new NotSupportedException("Concurrent modification are not allowed until transaction completes.");
    }

    private void ValidateChunkId(ChunkId chunkId)
    {
      // Rejects ids whose period lies at a different storage level than this store's.
      if (chunkId.Period.StorageLevel != this.storageLevel)
        throw new ArgumentException(string.Format("Invalid storage level."), "id");
    }

    private string GetLogMessage(string action, ChunkId id)
    {
      // For example, symbol S and chunk name N give "S Saving N " followed by the id.
      return symbol + action + this.chunkName + " " + id;
    }

    #endregion
  }
}
