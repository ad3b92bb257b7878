using System.Threading.Tasks;
using System.Collections.Generic;

namespace ZalraVo.Common.Threading
{
    /// <summary>
    /// Represents a variation of event that automatically resets to the nonsignaled state
    /// once the waiting thread is released, supporting async waiting.
    /// </summary>
    /// <remarks>
    /// This type is typically used to synchronize access to a shared resource via
    /// signaling between concurrent work items.
    /// </remarks>
    public class AsyncAutoresetEvent
    {
        /// <summary>
        /// Waiters are released first-in first-out, one per Set.
        /// </summary>
        private readonly Queue<TaskCompletionSource<object>> waiters = new Queue<TaskCompletionSource<object>>();
        private bool isSignaled;

        /// <summary>
        /// Waits for a signal from another coroutine or thread. Blocks the current thread.
        /// </summary>
        public void Wait()
        {
            WaitAsync().Wait();
        }

        /// <summary>
        /// Notifies a single waiter that an event has occurred.
        /// </summary>
        public void Set()
        {
            TaskCompletionSource<object> toRelease = null;

            lock (this.waiters)
            {
                // A Set with nobody waiting is remembered once; repeated Sets do not accumulate,
                // so two Sets followed by two waits release only the first.
                if (this.waiters.Count > 0)
                    toRelease = this.waiters.Dequeue();
                else if (! this.isSignaled)
                    this.isSignaled = true;
            }

            // Completed outside the lock because SetResult can run the waiter's continuation
            // synchronously on this thread.
            if (toRelease != null)
                toRelease.SetResult(null);
        }

        /// <summary>
        /// Asynchronously waits for a signal.
        /// Execution of the calling method is suspended until a signal is received.
        /// The calling thread is not blocked.
        /// </summary>
        /// <returns>Task represents the waiting process</returns>
        public Task WaitAsync()
        {
            lock (this.waiters)
            {
                if (this.isSignaled)
                {
                    this.isSignaled = false;
                    return CompletedTask.Default;
                }
                else
                {
                    var tcs = new TaskCompletionSource<object>();
                    this.waiters.Enqueue(tcs);
                    return tcs.Task;
                }
            }
        }
    }
}
