/*
 * Tests for the async coordination types: auto and manual reset events, a counter that signals at
 * zero, a queue whose consumers await items, and a list of pending requests keyed by id. Most
 * tests drive one object from the test thread and check task completion right after each call. So
 * waiters must already be completed when Set, Decrease or an enqueue returns.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZalraVo.Common.Threading;
using Xunit;

namespace ZalraVo.Common.Tests
{
    public class AsyncEventTests
    {
        [Fact]
        public void AutoResetEventReleasesOneWaiterASetAndRemembersOneSet()
        {
            // Sets go to waiters in the order they asked. With no waiter, two Sets are stored as
            // one, so only the next wait completes.
            var e = new AsyncAutoresetEvent();
            var first = e.WaitAsync();
            var second = e.WaitAsync();

            e.Set();
            Assert.True(first.IsCompleted);
            Assert.False(second.IsCompleted);
            e.Set();
            Assert.True(second.IsCompleted);

            e.Set();
            e.Set();
            Assert.True(e.WaitAsync().IsCompleted);
            Assert.False(e.WaitAsync().IsCompleted);
        }

        [Fact]
        public void ManualResetEventReleasesEveryWaiterUntilReset()
        {
            // A Reset before any Set leaves the pending waiter waiting. After Set every wait
            // completes until the next Reset.
            var e = new AsyncManualResetEvent();
            var waiting = e.WaitAsync();
            e.Reset();

            e.Set();
            Assert.True(waiting.IsCompleted);
            Assert.True(e.WaitAsync().IsCompleted);
            e.Reset();
            Assert.False(e.WaitAsync().IsCompleted);
        }

        [Fact]
        public void CounterReleasesWaitersWhenItFallsToZero()
        {
            // Increase and Add(2) raise the count to 3. Each Decrease returns the new count, and
            // the waiter completes only at 0.
            var counter = new AsyncCounter();
            Assert.True(counter.WaitZeroCount().IsCompleted);
            counter.Increase();
            counter.Add(2);
            var waiting = counter.WaitZeroCount();

            Assert.Equal(2, counter.Decrease());
            Assert.Equal(1, counter.Decrease());
            Assert.False(waiting.IsCompleted);
            Assert.Equal(0, counter.Decrease());
            Assert.True(waiting.IsCompleted);
        }
    }

    public class AsyncQueueTests
    {
        [Fact]
        public void WaitingConsumersTakeItemsFirstAndBatchesFillInTurn()
        {
            // Waiting consumers are served in the order they asked: 1 goes to Dequeue, 2 and 3
            // fill the batch, and 4 and 5 stay queued. DequeueRange(5) returns the two present
            // items without waiting for five. A range wait on an empty queue completes with
            // whatever the next enqueue brings.
            var queue = new AsyncQueue<int>();
            var one = queue.Dequeue();
            var batch = queue.DequeueRange(2);

            Assert.True(queue.TryEnqeue(1));
            Assert.True(queue.TryEnqeue(new[] { 2, 3, 4, 5 }));

            Assert.Equal(1, one.Result);
            Assert.Equal(new[] { 2, 3 }, batch.Result);
            Assert.Equal(new[] { 4, 5 }, queue.DequeueRange(5).Result);
            var partial = queue.DequeueRange(3);
            queue.TryEnqeue(new[] { 6 });
            Assert.Equal(new[] { 6 }, partial.Result);
        }

        [Fact]
        public void CloseCancelsWaitersButKeepsQueuedItems()
        {
            // Close cancels current and later waiters and refuses new items, but an item queued
            // before Close can still be taken.
            var queue = new AsyncQueue<int>();
            var waiting = queue.DequeueRange(2);
            queue.Close();
            Assert.True(waiting.IsCanceled);
            Assert.False(queue.TryEnqeue(1));
            Assert.True(queue.Dequeue().IsCanceled);

            queue = new AsyncQueue<int>();
            queue.TryEnqeue(7);
            queue.Close();
            Assert.Equal(7, queue.Dequeue().Result);
        }
    }

    public class WaitListTests
    {
        [Fact]
        public void EachPendingRequestCompletesOnce()
        {
            // A key still pending cannot be added twice, and a key completes only once. Once
            // completed, it can be added again. The trailing Wait makes the test observe
            // ThrowsAsync's outcome.
            using (var list = new WaitList<int, string>())
            {
                var answered = list.Add(1);
                var failed = list.Add(2);
                var cancelled = list.Add(3);

                Assert.ThrowsAsync<DuplicateWaitObjectException>(() => list.Add(1)).Wait();
                Assert.True(list.TrySetResult(1, "one"));
                Assert.False(list.TrySetResult(1, "again"));
                Assert.True(list.TrySetException(2, new FormatException()));
                list.CancelAll();

                Assert.Equal("one", answered.Result);
                Assert.IsType<FormatException>(failed.Exception.InnerException);
                Assert.True(cancelled.IsCanceled);
                list.Add(1);
            }
        }

        [Fact]
        public void ARequestTimesOutAfterItsTimeout()
        {
            // Only the request given a timeout fails with TimeoutException and raises OnTimeout
            // with its key; the one without stays pending.
            using (var list = new WaitList<string, int>(timeoutResolution: 5))
            {
                var timedOut = new ManualResetEventSlim();
                list.OnTimeout += key => { if (key == "slow") timedOut.Set(); };
                var slow = list.Add("slow", TimeSpan.FromMilliseconds(20));
                var patient = list.Add("patient");

                Assert.True(timedOut.Wait(Wait.Long));
                Assert.True(Wait.Until(() => slow.IsCompleted));
                Assert.IsType<TimeoutException>(slow.Exception.InnerException);
                Assert.False(patient.IsCompleted);
            }
        }
    }
}
