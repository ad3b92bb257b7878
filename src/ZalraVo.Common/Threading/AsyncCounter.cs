/*
 * Counts outstanding work with interlocked updates and lets callers await the count reaching zero
 * or below. Waiters are released only from Decrease.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

namespace ZalraVo.Common.Threading
{
    public class AsyncCounter
    {
        private int count;

        private List<TaskCompletionSource<object>> waiters = new List<TaskCompletionSource<object>>();

        public int Count { get { return count; } }

        public int Add(int count)
        {
            return System.Threading.Interlocked.Add(ref this.count, count);
        }

        public int Increase()
        {
            return System.Threading.Interlocked.Increment(ref count);
        }

        public int Decrease()
        {
            // The decrement happens before the lock is taken, so a waiter added under the lock on
            // a stale positive count is still released by this call. For example, starting from 2,
            // the first Decrease gives 1 and wakes no one, and the second gives 0 and completes
            // all waiters.
            var res = System.Threading.Interlocked.Decrement(ref count);
            if (res <= 0)
            {
                lock (waiters)
                {
                    waiters.ForEach(w => w.TrySetResult(null));
                    waiters.Clear();
                }
            }

            return res;
        }

        public Task WaitZeroCount()
        {
            lock (waiters)
            {
                if (count <= 0)
                    return CompletedTask.Default;

                var newTcs = new TaskCompletionSource<object>();
                waiters.Add(newTcs);
                return newTcs.Task;
            }
        }
    }
}
