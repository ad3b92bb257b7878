using System;
using System.Threading;

namespace ZalraVo.Common.Threading
{
    /// <summary>
    /// Takes the lock at once and releases it when the returned object is disposed, so a lock can
    /// be held by a using block. Dispose on the thread that took it.
    /// </summary>
    public static class ReaderWriterLockSlimExtensions
    {
        public static IDisposable GetReadLock(this ReaderWriterLockSlim slim)
        {
            slim.EnterReadLock();
            return new LockRelease(slim.ExitReadLock);
        }

        public static IDisposable GetWriteLock(this ReaderWriterLockSlim slim)
        {
            slim.EnterWriteLock();
            return new LockRelease(slim.ExitWriteLock);
        }

        private class LockRelease : IDisposable
        {
            private readonly Action exit;

            public LockRelease(Action exit)
            {
                this.exit = exit;
            }

            public void Dispose()
            {
                exit();
            }
        }
    }
}
