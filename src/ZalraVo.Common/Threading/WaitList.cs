/*
 * Lets callers register a key and get a task that another party later completes by key with a
 * result, exception or cancellation, or that fails with a TimeoutException once its deadline
 * passes. Entries live in a concurrent dictionary, and every completion path first removes the
 * key, so whichever path removes it is the one that completes the task. A timer started in the
 * constructor polls the dictionary for expired entries, and Dispose stops that timer without
 * completing pending tasks.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ZalraVo.Common.Threading
{
    public class WaitList<KT, VT> : IDisposable
    {
        /// <summary>
        /// Holds the completion source handed out by Add and the UTC deadline, which stays null
        /// when no timeout was given.
        /// </summary>
        private struct WaitItem
        {
            private TaskCompletionSource<VT> taskSrc;
            private DateTime? expired;

            public WaitItem(TimeSpan? timeout)
            {
                taskSrc = new TaskCompletionSource<VT>();
                if (timeout != null)
                    expired = DateTime.UtcNow + timeout.Value;
                else
                    expired = null;
            }

            public TaskCompletionSource<VT> TaskSrc { get { return taskSrc; } }
            public DateTime? Expired { get { return expired; } }
        }

        private ConcurrentDictionary<KT, WaitItem> innerCollection = new ConcurrentDictionary<KT, WaitItem>();
        private Timer timeoutTimer;
        private Action<KT> onTimeout = param => { };

        public WaitList(int timeoutResolution = 10)
        {
            // A due time of 0 starts polling at once, then every timeoutResolution milliseconds
            // (10 by default), so a deadline may be noticed up to one period late.
            timeoutTimer = new Timer(MonitorTimeout, null, 0, timeoutResolution);
        }

        public event Action<KT> OnTimeout
        {
            // Compare-and-swap loop: the combined delegate is stored only if no other thread
            // changed onTimeout in the meantime, otherwise it retries with the newer value.
            add { Action<KT> nv, tv; do { tv = onTimeout; nv = (Action<KT>)Delegate.Combine(tv, value); } while (Interlocked.CompareExchange(ref onTimeout, nv, tv) != tv); }
            remove { Action<KT> nv, tv; do { tv = onTimeout; nv = (Action<KT>)Delegate.Remove(tv, value); } while (Interlocked.CompareExchange(ref onTimeout, nv, tv) != tv); }
        }

        public Task<VT> Add(KT key, TimeSpan? timeout = null)
        {
            var waitItem = new WaitItem(timeout);
            // A key that is still pending cannot be added again, but once it is completed and
            // removed it can be reused.
            if (!innerCollection.TryAdd(key, waitItem))
                throw new DuplicateWaitObjectException("Duplicate Key " + key);
            return waitItem.TaskSrc.Task;
        }

        public bool TrySetResult(KT key, VT result)
        {
            WaitItem waitItem;
            if (!innerCollection.TryRemove(key, out waitItem))
                return false;
            return waitItem.TaskSrc.TrySetResult(result);
        }

        public bool TrySetException(KT key, Exception ex)
        {
            WaitItem waitItem;
            if (!innerCollection.TryRemove(key, out waitItem))
                return false;
            return waitItem.TaskSrc.TrySetException(ex);
        }

        public bool TrySetCanceled(KT key)
        {
            WaitItem waitItem;
            if (!innerCollection.TryRemove(key, out waitItem))
                return false;
            return waitItem.TaskSrc.TrySetCanceled();
        }

        public void CancelAll()
        {
            foreach (var item in innerCollection)
                TrySetCanceled(item.Key);
        }

        private void HandleOperationTimeout(KT key)
        {
            WaitItem waitItem;
            if (!innerCollection.TryRemove(key, out waitItem))
                return;
            // Subscribers run before the task faults, and the key is already gone from the list
            // when they are called.
            onTimeout(key);
            waitItem.TaskSrc.TrySetException(new TimeoutException());
        }

        private void MonitorTimeout(object state)
        {
            var nowTime = DateTime.UtcNow;
            // Comparing with a null Expired yields false, so entries added without a timeout are
            // never picked up here.
            foreach (var key in innerCollection.Where(p => nowTime > p.Value.Expired))
                HandleOperationTimeout(key.Key);
        }

        public void Dispose()
        {
            timeoutTimer.Dispose();
        }
    }
}
