/*
 * An awaitable producer-consumer queue. A consumer gets a task that is either completed at once
 * from buffered items or parked as a request, and producers hand items straight to parked requests
 * in arrival order before buffering the rest. All changes happen under a lock on innerQueue, so
 * requests park only when the buffer is empty. Close stops new items and cancels parked requests;
 * buffered items can still be dequeued, and after they run out dequeues return canceled tasks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZalraVo.Common.Threading
{
    public class AsyncQueue<T>
    {
        private Queue<T> innerQueue = new Queue<T>();
        /// <summary>
        /// Pending consumers, oldest first, held behind one interface so producers can serve either
        /// one-item or many-item requests.
        /// </summary>
        private Queue<IConsumerRequest> awaitingRequests = new Queue<IConsumerRequest>();

        public int Count { get { return innerQueue.Count; } }

        public bool IsClosed { get; private set; }

        public Task<T> Dequeue()
        {
            lock (innerQueue)
            {
                if (innerQueue.Count > 0)
                {
                    var src = new TaskCompletionSource<T>();
                    src.SetResult(innerQueue.Dequeue());
                    return src.Task;
                }
                else if (IsClosed)
                {
                    var src = new TaskCompletionSource<T>();
                    src.SetCanceled();
                    return src.Task;
                }
                else
                {
                    var request = new OneItemRequest();
                    awaitingRequests.Enqueue(request);
                    return request.Task;
                }
            }
        }

        /// <summary>
        /// Returns between one and maxItems buffered items without waiting; with 5 buffered,
        /// DequeueRange(3) returns 3 and leaves 2. When the buffer is empty, it parks a request for
        /// a later enqueue to fill.
        /// </summary>
        public Task<List<T>> DequeueRange(int maxItems)
        {
            lock (innerQueue)
            {
                if (innerQueue.Count > 0)
                {
                    var result = new List<T>(maxItems);
                    while (innerQueue.Count > 0 && result.Count < maxItems)
                        result.Add(innerQueue.Dequeue());

                    var src = new TaskCompletionSource<List<T>>();
                    src.SetResult(result);
                    return src.Task;
                }
                else if (IsClosed)
                {
                    var src = new TaskCompletionSource<List<T>>();
                    src.SetCanceled();
                    return src.Task;
                }
                else
                {
                    var request = new ManyItemRequest(maxItems);
                    awaitingRequests.Enqueue(request);
                    return request.Task;
                }
            }
        }

        /// <summary>
        /// A single item always signals the oldest request, so a many-item request waiting for up
        /// to 3 completes with just this one item.
        /// </summary>
        public bool TryEnqeue(T item)
        {
            lock (innerQueue)
            {
                if (IsClosed)
                    return false;

                if (awaitingRequests.Count != 0)
                {
                    var request = awaitingRequests.Dequeue();
                    request.AddItem(item);
                    request.Signal();
                }
                else
                    innerQueue.Enqueue(item);

                return true;
            }
        }

        /// <summary>
        /// Fills requests in order and signals each one when it is full. For example, items 1-5
        /// with a Many(3) then a One waiting: 1-3 complete the first, 4 the second, and 5 is
        /// buffered. A request still partly filled at the end is signaled with what it has.
        /// </summary>
        public bool TryEnqeue(IEnumerable<T> items)
        {
            lock (innerQueue)
            {
                if (IsClosed)
                    return false;

                IConsumerRequest currentRequest = null;
                foreach (var item in items)
                {
                    // currentRequest carries over between items while a many-item request fills,
                    // even after the waiter queue is empty.
                    if (awaitingRequests.Count > 0 || currentRequest != null)
                    {
                        if (currentRequest == null)
                            currentRequest = awaitingRequests.Dequeue();

                        currentRequest.AddItem(item);
                        if (currentRequest.Count >= currentRequest.Size)
                        {
                            currentRequest.Signal();
                            currentRequest = null;
                        }
                    }
                    else
                        innerQueue.Enqueue(item);
                }

                if (currentRequest != null)
                    currentRequest.Signal();

                return true;
            }
        }

        public void Close()
        {
            lock (innerQueue)
            {
                if (IsClosed)
                    return;

                IsClosed = true;

                // Waiting tasks end canceled, the same outcome as a Dequeue on a closed, empty
                // queue.
                foreach (var request in awaitingRequests)
                    request.Cancel();

                awaitingRequests.Clear();
            }
        }

        private class OneItemRequest : IConsumerRequest
        {
            private TaskCompletionSource<T> taskSrc = new TaskCompletionSource<T>();
            private T result;

            public int Size { get { return 1; } }

            public Task<T> Task { get { return taskSrc.Task; } }

            /// <summary>
            /// Count equals Size, so the batch enqueue signals this request right after its one
            /// item.
            /// </summary>
            public int Count { get { return 1; } }

            public void AddItem(T item)
            {
                this.result = item;
            }

            public void Signal()
            {
                taskSrc.SetResult(result);
            }

            public void Cancel()
            {
                taskSrc.SetCanceled();
            }
        }

        private class ManyItemRequest : IConsumerRequest
        {
            private TaskCompletionSource<List<T>> taskSrc = new TaskCompletionSource<List<T>>();
            private List<T> result;
            private int size;

            public ManyItemRequest(int size)
            {
                this.size = size;
                this.result = new List<T>(size);
            }

            public int Size { get { return size; } }

            public int Count { get { return result.Count; } }

            public Task<List<T>> Task { get { return taskSrc.Task; } }

            public void AddItem(T item)
            {
                result.Add(item);
            }

            public void Signal()
            {
                taskSrc.SetResult(result);
            }

            public void Cancel()
            {
                taskSrc.SetCanceled();
            }
        }

        private interface IConsumerRequest
        {
            int Size { get; }
            int Count { get; }
            void AddItem(T item);
            void Signal();
            void Cancel();
        }
    }
}
