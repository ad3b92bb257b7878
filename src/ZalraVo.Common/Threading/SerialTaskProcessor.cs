/*
 * Runs tasks one at a time, in queue order, on a single dedicated thread fed by a
 * BlockingCollection bounded to maxQueueSize, so Enqueue blocks while the queue is full. Close
 * completes the queue and gives the worker msTimeout to drain what is left.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace ZalraVo.Common.Threading
{
    public abstract class SerialTaskProcessor<T>
    {
        private Thread workerThread;
        private BlockingCollection<T> queue;
        private ManualResetEvent stopEvent = new ManualResetEvent(false);

        public SerialTaskProcessor(int maxQueueSize)
        {
            queue = new BlockingCollection<T>(maxQueueSize);
            workerThread = new Thread(WorkerLoop);
            workerThread.Start();
        }

        public int TasksCount { get { return queue.Count; } }

        protected abstract void ExecuteTask(T task);

        public virtual void Enqueue(T task)
        {
            queue.Add(task);
        }

        public virtual void Close(int msTimeout)
        {
            queue.CompleteAdding();
            if (!workerThread.Join(msTimeout))
            {
                workerThread.Abort();
                throw new TimeoutException("Failed to gracefully stop an inner worker thread within the specified timeout. The thread is aborted.");
            }
        }

        private void WorkerLoop()
        {
            try
            {
                while (true)
                {
                    // Once Close has completed the queue and it is empty, Take throws
                    // InvalidOperationException, and the outer catch turns that into a normal
                    // thread exit.
                    T task = queue.Take();
                    try { ExecuteTask(task); }
                    catch (InvalidOperationException) { }
                }
            }
            catch (InvalidOperationException)
            { }
        }
    }
}
