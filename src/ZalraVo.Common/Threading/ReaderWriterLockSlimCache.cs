/*
 * Keeps one process-wide pool of recursion-enabled ReaderWriterLockSlim objects: Get hands out a
 * pooled lock when the bag has one and otherwise creates a new one, and Put adds a lock back so
 * later callers can reuse it.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace ZalraVo.Common.Threading
{
    public class ReaderWriterLockSlimCache
    {
        private static readonly ReaderWriterLockSlimCache instance = new ReaderWriterLockSlimCache();
        private readonly ConcurrentBag<ReaderWriterLockSlim> bag;

        private ReaderWriterLockSlimCache()
        {
            bag = new ConcurrentBag<ReaderWriterLockSlim>();
        }

        public static ReaderWriterLockSlimCache Instance
        {
            get { return instance; }
        }

        public ReaderWriterLockSlim Get()
        {
            ReaderWriterLockSlim slim;
            if (bag.TryTake(out slim))
                return slim;
            return new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        }

        public void Put(ReaderWriterLockSlim slim)
        {
            bag.Add(slim);
        }
    }
}
