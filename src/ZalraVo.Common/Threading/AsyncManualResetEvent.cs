/*
 * An awaitable event that stays signaled from Set until Reset, which swaps in a fresh
 * TaskCompletionSource.
 */
using System.Threading.Tasks;

namespace ZalraVo.Common.Threading
{
    public class AsyncManualResetEvent
    {
        private volatile TaskCompletionSource<object> taskSrc = new TaskCompletionSource<object>();
        private object _lockObj = new object();

        public void Reset() 
        {
            lock (_lockObj)
            {
                // Only a completed source is replaced, so waiters on an unset event keep the same
                // pending task until the next Set.
                if (taskSrc.Task.IsCompleted)
                    taskSrc = new TaskCompletionSource<object>();
            }
        }

        public void Set()
        {
            lock (_lockObj)
            {
                taskSrc.TrySetResult(null);
            }
        }

        public void Wait() { WaitAsync().Wait(); }

        public Task WaitAsync()
        {
            lock (_lockObj)
            {
                return taskSrc.Task;
            }
        }
    }
}
