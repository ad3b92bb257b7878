/*
 * Provides locking at two levels: a global reader-writer lock, and per-key reader-writer locks
 * kept in a dictionary only while someone holds or waits for them. Keyed acquisitions first take a
 * global shared handle, so a global exclusive holder shuts out every keyed user. Per-key lock
 * objects come from ReaderWriterLockSlimCache, and each keyed call returns a handle whose disposal
 * undoes the acquisition.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ZalraVo.Common.Threading
{
    public class ResourceLock<T>
    {
        #region Fields (2) 

        private readonly ReaderWriterLockSlim globalLock;
        private readonly Dictionary<T, KeyLockValue> keyLocks;

        #endregion Fields 

        #region Constructors (1) 

        public ResourceLock()
        {
            globalLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            keyLocks = new Dictionary<T, KeyLockValue>();
        }

        #endregion Constructors 

        #region Public methods (4) 

        public IDisposable GetShared()
        {
            return globalLock.GetReadLock();
        }

        public IDisposable GetExclusive()
        {
            return globalLock.GetWriteLock();
        }

        public IDisposable GetShared(T key)
        {
            return GetKeyLock(key, slim => slim.GetReadLock());
        }

        public IDisposable GetExclusive(T key)
        {
            return GetKeyLock(key, slim => slim.GetWriteLock());
        }

        #endregion Public methods 

        #region Private methods (1) 

        /// <summary>
        /// The dictionary is touched only inside lock(keyLocks), but the key lock itself is
        /// acquired after leaving it, so waiting on a busy key does not block callers working on
        /// other keys.
        /// </summary>
        private IDisposable GetKeyLock<TLock>(T key, Func<ReaderWriterLockSlim, TLock> lockFactory)
            where TLock : IDisposable
        {
            KeyLockValue value;
            var globalSharedLock = globalLock.GetReadLock();
            lock (keyLocks)
            {
                if (!keyLocks.TryGetValue(key, out value))
                {
                    value = new KeyLockValue {Lock = ReaderWriterLockSlimCache.Instance.Get()};
                    keyLocks.Add(key, value);
                }
                // WaitCount counts holders plus callers still waiting for this key; it is raised
                // before acquiring, so a concurrent release cannot remove the entry in between.
                // Example: two callers for key A give 2, the first release makes it 1, and the
                // entry stays.
                value.WaitCount++;
            }
            var keySharedLock = lockFactory(value.Lock);
            return new Disposable(() =>
                                      {
                                          lock (keyLocks)
                                          {
                                              value.WaitCount--;
                                              // When the count drops to zero the entry is removed,
                                              // so the next caller for that key gets a fresh lock
                                              // from the cache.
                                              if (value.WaitCount <= 0)
                                                  keyLocks.Remove(key);
                                          }
                                          // The key lock is released before the global shared
                                          // handle, the reverse of acquisition order.
                                          keySharedLock.Dispose();
                                          globalSharedLock.Dispose();
                                      });
        }

        #endregion Private methods 

        #region Nested Classes (2) 

        class Disposable : IDisposable
        {
            #region Fields (1) 

            private readonly Action dispose;

            #endregion Fields 

            #region Constructors (1) 

            public Disposable(Action dispose)
            {
                this.dispose = dispose;
            }

            #endregion Constructors 

            #region Public methods (1) 

            public void Dispose()
            {
                dispose();
            }

            #endregion Public methods 
        }

        private class KeyLockValue
        {
            #region Fields (2) 

            public ReaderWriterLockSlim Lock;
            public int WaitCount;

            #endregion Fields 
        }

        #endregion Nested Classes 
    }
}
