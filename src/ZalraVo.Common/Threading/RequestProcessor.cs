/*
 * Runs a fixed set of worker threads that pull requests from a request stream and pass each one to
 * the subclass's ProcessRequest. Workers poll the stream with a one-second timeout, so between
 * requests each one checks a shared disposed flag under _sync. Close shuts the stream, raises that
 * flag and blocks until the running-worker count reaches zero; each exiting worker lowers that
 * count.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace ZalraVo.Common.Threading
{
    public abstract class RequestProcessor<T>
    {
        private object _sync = new object();
        private List<Thread> workers = new List<Thread>();
        private bool isDisposed;
        private IRequestSteram<T> requestQueue;
        /// <summary>
        /// Counts workers that have not yet left WorkerProc; the last one to leave pulses Close out
        /// of its wait.
        /// </summary>
        private int runningWorkers;

        public RequestProcessor(IRequestSteram<T> queue)
        {
            if (queue == null)
                throw new ArgumentNullException("queue");

            requestQueue = queue;
            InitThreads(Environment.ProcessorCount, ThreadPriority.Normal);
        }

        public RequestProcessor(int threads, ThreadPriority priority)
        {
            requestQueue = new DefaultRequestStream();
            InitThreads(threads, priority);
        }

        /// <summary>
        /// Fallback stream for the thread-count constructor, backed by an unbounded
        /// BlockingCollection.
        /// </summary>
        private class DefaultRequestStream : IRequestSteram<T>
        {
            private readonly BlockingCollection<T> items = new BlockingCollection<T>();

            public void Close(bool completeAllRequests)
            {
                // CompleteAdding stops further additions; when completeAllRequests is false, the
                // queued items are then drained and discarded so workers find nothing left.
                items.CompleteAdding();
                if (!completeAllRequests)
                {
                    T dropped;
                    while (items.TryTake(out dropped)) { }
                }
            }

            public T Next(int timeout)
            {
                T item;
                return items.TryTake(out item, timeout) ? item : default(T);
            }
        }

        private void InitThreads(int threads, ThreadPriority priority)
        {
            runningWorkers = threads;
            for (int i = 0; i < threads; i++)
            {
                Thread t = new Thread(WorkerProc);
                t.Priority = priority;
                workers.Add(t);
                t.Start();
            }
        }

        protected abstract void ProcessRequest(T request);

        protected virtual void OnNewRequest(T requets, int queueLen)
        {
        }

        private void WorkerProc()
        {
            while (true)
            {
                var request = requestQueue.Next(1000);
                // A timed-out Next yields default(T); a null request is skipped and the loop goes
                // straight to the disposed check.
                if (request != null)
                {
                    // Exceptions from ProcessRequest are swallowed so one failing request does not
                    // end the worker.
                    try
                    {
                        ProcessRequest(request);
                    }
                    catch (Exception)
                    {
                    }
                }
                lock (_sync)
                {
                    if (isDisposed)
                    {
                        runningWorkers--;
                        if (runningWorkers == 0)
                            Monitor.Pulse(_sync);
                        break;
                    }
                }
            }
        }

        public void Close(bool completeAllRequests)
        {
            requestQueue.Close(completeAllRequests);
            lock (_sync)
            {
                if (isDisposed)
                    return;
                isDisposed = true;
                Monitor.PulseAll(_sync);
                // Each exiting worker decrements the count and the last one pulses, so this loop
                // returns only once every worker has left WorkerProc.
                while (runningWorkers > 0)
                    Monitor.Wait(_sync);
            }
        }
    }
}
