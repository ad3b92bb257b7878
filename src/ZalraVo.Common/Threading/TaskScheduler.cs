/*
 * Runs IBasicTask items on a fixed number of threads that all take from one shared
 * BlockingCollection, which is unbounded when maxQueueSize is 0 or less. Workers poll with a 100
 * ms timeout until the closed flag is set, and pass any exception thrown by a task to the handlers
 * attached through OnTaskException. Close can first complete the queue and wait for it to drain,
 * then sets closed and joins every worker, aborting any that outlive the timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ZalraVo.Common.Threading
{
    public class TaskScheduler : IDisposable
    {
        private object _sync = new object();
        private Thread[] threads;
        private bool closed;
        private ManualResetEvent completionEvent = new ManualResetEvent(false);
        private BlockingCollection<IBasicTask> innerQueue;
        /// <summary>
        /// Starts as a no-op so WorkerLoop can invoke it without a null check; the event accessors
        /// combine handlers onto it.
        /// </summary>
        private Action<Exception> handleTaskExcetpion = exception => { };

        public TaskScheduler()
            : this(Environment.ProcessorCount)
        {
        }

        public TaskScheduler(int threadCount, int maxQueueSize = 0)
        {
            if (threadCount <= 0)
                throw new ArgumentException("threadCount");

            threads = new Thread[threadCount];
            for (int i = 0; i < threadCount; i++)
                threads[i] = new Thread(WorkerLoop);
            foreach (var t in threads)
                t.Start();

            if (maxQueueSize > 0)
                innerQueue = new BlockingCollection<IBasicTask>(maxQueueSize);
            else
                innerQueue = new BlockingCollection<IBasicTask>();
        }

        private void WorkerLoop(object state)
        {
            while (!closed)
            {
                try
                {
                    var task = Next;
                    if (task != null)
                        task.DoTask();
                }
                catch (Exception ex)
                {
                    handleTaskExcetpion(ex);
                }
            }
        }

        public void Close(bool gracefulClose = false, int timeout = -1)
        {
            lock (_sync)
            {
                if (!closed)
                {
                    CloseQueue(gracefulClose, timeout);
                    closed = true;
                    // The timeout applies to each thread in turn, so with 4 threads and 3000 ms
                    // Close can wait up to 12 seconds; 0 or less joins with no limit.
                    if (timeout <= 0)
                    {
                        foreach (var t in threads)
                            t.Join();
                    }
                    else
                    {
                        foreach (var t in threads)
                        {
                            var wasClosed = t.Join(timeout);
                            if (!wasClosed)
                                t.Abort();
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            Close(false, 3000);
        }

        #region Exception handling

        public event Action<Exception> OnTaskException
        {
            add
            {
                Action<Exception> initial, computed;
                // Lock-free update: the combined delegate is published only if the field still
                // holds the value it was built from; otherwise the loop retries with the newer
                // value.
                do
                {
                    initial = handleTaskExcetpion;
                    computed = (Action<Exception>)Delegate.Combine(initial, value);
                } while (Interlocked.CompareExchange(ref handleTaskExcetpion, computed, initial) != initial);
            }
            remove
            {
                Action<Exception> initial, computed;
                do
                {
                    initial = handleTaskExcetpion;
                    computed = (Action<Exception>)Delegate.Remove(initial, value);
                } while (Interlocked.CompareExchange(ref handleTaskExcetpion, computed, initial) != initial);
            }
        }

        #endregion

        #region Enqueue

        public bool TryEnqeueu(IBasicTask task, int timeout)
        {
            return innerQueue.TryAdd(task, timeout);
        }

        public bool TryEnqeueu(IBasicTask task)
        {
            return innerQueue.TryAdd(task);
        }

        /// <summary>
        /// TryAdd with no timeout returns false at once when a bounded queue is full, and that
        /// becomes QueueOverflowException; an unbounded queue never reports full.
        /// </summary>
        public void Enqeueu(IBasicTask task)
        {
            if (!innerQueue.TryAdd(task))
                throw new QueueOverflowException();
        }

        #endregion

        private IBasicTask Next
        {
            get
            {
                IBasicTask task;
                innerQueue.TryTake(out task, 100);
                // IsCompleted is true only after CompleteAdding and once the queue is empty, so
                // this releases the graceful-close wait in CloseQueue.
                if (innerQueue.IsCompleted)
                    completionEvent.Set();
                return task;
            }
        }

        private void CloseQueue(bool gracefulClose, int timeout)
        {
            // Without gracefulClose the queue is left open, and tasks still in it are never run
            // once the workers stop.
            if (gracefulClose)
            {
                innerQueue.CompleteAdding();
                completionEvent.WaitOne(timeout);
            }
        }

        public int QueueSize { get { return innerQueue.Count; } }
    }
}
