/*
 * Once Set, completes every current and later wait; TrySetResult makes repeat Set calls harmless.
 */
using System.Threading.Tasks;

namespace ZalraVo.Common.Threading
{
    public class AsyncOneUseEvent
    {
        private TaskCompletionSource<object> taskSrc = new TaskCompletionSource<object>();

        public void Set()
        {
            taskSrc.TrySetResult(null);
        }

        public void Wait() { WaitAsync().Wait(); }

        public Task WaitAsync()
        {
            return taskSrc.Task;
        }
    }
}
