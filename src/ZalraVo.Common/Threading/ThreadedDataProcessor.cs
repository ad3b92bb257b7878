/*
 * Splits one data item into contiguous index ranges and processes them in parallel on a fixed set
 * of threads, each owning one slot of a shared tasks array. Process publishes one Task per thread
 * under _syncWorkers and wakes the waiting workers, then waits on every Task's completion event
 * before clearing the array. Init must run before Process, and Stop interrupts the workers out of
 * their wait. _syncSate keeps these three calls from overlapping, so only one batch runs at a
 * time.
 */
using System;
using System.Threading;

namespace ZalraVo.Common.Threading
{
    public abstract class ThreadedDataProcessor<D>
    {
        object _syncSate = new object();
        object _syncWorkers = new object();

        Thread[] threads;
        int threadsCount;
        ThreadPriority threadsPriority;
        Task[] tasks;

        protected abstract int GetLength(D data);

        protected abstract void ProcessDataChunk(D data, int chunkStart, int chunkEnd);

        public ThreadedDataProcessor(ThreadPriority threadsPriority)
        {
            threadsCount = Environment.ProcessorCount;
            // The cap of 64 keeps the WaitAll in Process within its 64-handle limit.
            if (threadsCount > 64)
                threadsCount = 64;

            this.threadsPriority = threadsPriority;
        }

        public ThreadedDataProcessor(int threadsCount, ThreadPriority threadsPriority)
            : this(threadsPriority)
        {
            if (threadsCount <= 0 || threadsCount > 64)
                throw new ArgumentException("Threads count must be between 1 and 64.", "threadsCount");

            this.threadsCount = threadsCount;
        }

        public virtual void Init()
        {
            lock (_syncSate)
            {
                threads = new Thread[threadsCount];
                for (int i = 0; i < threadsCount; i++)
                {
                    Thread th = new Thread(WorkerThread);
                    th.Priority = threadsPriority;
                    threads[i] = th;
                    // Each worker gets its index, which fixes the tasks slot it will read.
                    th.Start(i);
                }
            }
        }

        public virtual void Stop()
        {
            lock (_syncSate)
            {
                foreach (Thread t in threads)
                {
                    // Interrupt throws ThreadInterruptedException in the worker when it is blocked
                    // in Monitor.Wait, or the next time it blocks, and that ends its loop.
                    t.Interrupt();
                    t.Join();
                }
                threads = null;
            }
        }

        public void Process(D data)
        {
            lock (_syncSate)
            {
                if (threads == null)
                    throw new InvalidOperationException("ThreadedDataProcessor has been either not initialized or already stopped.");

                WaitHandle[] eventHandles = new WaitHandle[threadsCount];

                lock (_syncWorkers)
                {
                    {
                        tasks = new Task[threadsCount];
                        int length = GetLength(data);
                        // The remainder is spread as one extra item for each of the first threads.
                        // Example: length 10 with 4 threads gives average 2 and extra 2, so sizes
                        // 3, 3, 2, 2 and ranges 0-3, 3-6, 6-8, 8-10, each ending where the next
                        // starts. With fewer items than threads, the last chunks are empty but
                        // still get a ProcessDataChunk call.
                        int average = length/threadsCount;
                        int extra = length%threadsCount;
                        int current = 0;
                        for (int i = 0; i < threadsCount; i++)
                        {
                            int chunkSize = average + (i < extra ? 1 : 0);
                            Task t = new Task(data, current, current + chunkSize);
                            tasks[i] = t;
                            eventHandles[i] = t.CompletedEvent;
                            current += chunkSize;
                        }
                        Monitor.PulseAll(_syncWorkers);
                    }
                }

                WaitHandle.WaitAll(eventHandles);

                lock (_syncWorkers)
                {
                    tasks = null;
                }
            }
        }

        void WorkerThread(object param)
        {
            int threadIndex = (int)param;
            try
            {
                while (true)
                {
                    Task task = null;
                    lock (_syncWorkers)
                    {
                        // After finishing its chunk a worker returns here while tasks is still
                        // set; the IsCompleted check stops it from processing the same chunk twice
                        // and sends it back to waiting.
                        while (tasks == null || tasks[threadIndex].IsCompleted)
                        {
                            Monitor.Wait(_syncWorkers);
                        }
                        task = tasks[threadIndex];
                    }
                    try
                    {
                        ProcessDataChunk(task.Data, task.ChunkStart, task.ChunkEnd);
                    }
                    catch (Exception ex)
                    {
                        // A failing chunk is reported but still marked completed, so Process does
                        // not wait forever.
                        OnException(ex, threadIndex);
                    }
                    task.SetCompleted();
                }
            }
            catch (ThreadInterruptedException) { }
            catch (Exception ex)
            {
                OnException(ex, threadIndex);
            }
        }

        protected virtual void OnException(Exception ex, int threadId) { }

        private class Task
        {
            public Task(D data, int start, int end)
            {
                CompletedEvent = new AutoResetEvent(false);
                Data = data;
                ChunkStart = start;
                ChunkEnd = end;
            }
            public AutoResetEvent CompletedEvent { get; private set; }
            public int ChunkStart { get; private set; }
            public int ChunkEnd { get; private set; }
            public D Data { get; private set; }
            public bool IsCompleted { get; private set; }

            public void SetCompleted()
            {
                IsCompleted = true;
                CompletedEvent.Set();
            }
        }
    }
}
