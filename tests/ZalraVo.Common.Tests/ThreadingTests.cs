/*
 * Tests the threading helpers: keyed locks, shared and exclusive resource locks, a host for a
 * fixed number of threads, a processor that splits an array across threads, a periodic timer, and
 * a request processor fed from a queue. Blocking is judged by timing. Each lock is taken on its
 * own task; a task still unfinished after 100 ms counts as blocked, and one that finishes within
 * Wait.Long counts as free. Conditions that arise on worker threads are awaited with Wait.Until
 * rather than with fixed sleeps.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZalraVo.Common.Threading;
using Xunit;

namespace ZalraVo.Common.Tests
{
    public class LockTests
    {
        // Starts work on its own thread, since the locks belong to the thread that takes them.
        static Task<bool> TakeAndRelease(Func<IDisposable> take, ManualResetEventSlim release = null)
        {
            return Task.Factory.StartNew(() =>
            {
                // The lock is held until release is set or Wait.Long passes, and the result is
                // false only if that wait timed out; with no event, the lock is released at once.
                using (take())
                    return release == null || release.Wait(Wait.Long);
            }, TaskCreationOptions.LongRunning);
        }

        [Fact]
        public void KeyLockSerializesOneKeyOnly()
        {
            var locks = new KeyLock<string>();
            Task<bool> sameKey;
            // The test thread holds "a". Another key stays free, and the same key blocks until
            // this block ends. Retaking "a" afterwards shows that the waiting task gave it back.
            using (locks.GetLock("a"))
            {
                Assert.True(TakeAndRelease(() => locks.GetLock("b")).Wait(Wait.Long));
                sameKey = TakeAndRelease(() => locks.GetLock("a"));
                Assert.False(sameKey.Wait(100));
            }
            Assert.True(sameKey.Wait(Wait.Long));
            using (locks.GetLock("a")) { }
        }

        [Fact]
        public void ResourceLockSharesReadersAndGivesWritersSoleUse()
        {
            var locks = new ResourceLock<string>();
            var release = new ManualResetEventSlim();
            // This reader holds a shared lock on "a" until release is set. A second reader and an
            // exclusive lock on another key go through, while an exclusive lock on "a" and the
            // keyless exclusive lock both wait for it.
            var reader = TakeAndRelease(() => locks.GetShared("a"), release);

            Assert.True(TakeAndRelease(() => locks.GetShared("a")).Wait(Wait.Long));
            Assert.True(TakeAndRelease(() => locks.GetExclusive("b")).Wait(Wait.Long));
            var writer = TakeAndRelease(() => locks.GetExclusive("a"));
            var global = TakeAndRelease(() => locks.GetExclusive());
            Assert.False(Task.WaitAny(new Task[] { writer, global }, 100) >= 0);

            release.Set();
            Assert.True(Task.WaitAll(new Task[] { reader, writer, global }, Wait.Long));
        }
    }

    public class ThreadHostTests
    {
        [Fact]
        public void HostedThreadsRunUntilStopAndFinishTheirWork()
        {
            var host = new ThreadHost(3);
            var running = new CountdownEvent(3);
            var finished = new ConcurrentBag<bool>();
            host.Start(token =>
            {
                running.Signal();
                while (!token.IsStopRequested)
                    Thread.Sleep(1);
                finished.Add(token.IsCompletionRequired);
            });

            Assert.Throws<InvalidOperationException>(() => host.Start(t => { }));
            Assert.True(running.Wait(Wait.Long));
            // Stop with completeWork sets both IsStopRequested and IsCompletionRequired, so all
            // three loops exit and each records true.
            host.Stop(completeWork: true, timeout: Wait.Long);
            Assert.Equal(new[] { true, true, true }, finished);

            // The host can start again after Stop. These delegates record false without looking at
            // the token, and the count of 6 relies on all three having run by the time Stop
            // returns.
            host.Start(t => finished.Add(false));
            host.Stop();
            Assert.Equal(6, finished.Count);
            Assert.Throws<ArgumentException>(() => new ThreadHost(0));
        }
    }

    public class ThreadedDataProcessorTests
    {
        class Ranges : ThreadedDataProcessor<int[]>
        {
            public readonly ConcurrentBag<Tuple<int, int>> Seen = new ConcurrentBag<Tuple<int, int>>();
            public readonly ConcurrentBag<Exception> Errors = new ConcurrentBag<Exception>();

            public Ranges(int threads) : base(threads, ThreadPriority.Normal) { }

            protected override int GetLength(int[] data) { return data.Length; }

            protected override void ProcessDataChunk(int[] data, int start, int end)
            {
                if (data[0] < 0)
                    throw new FormatException();
                Seen.Add(Tuple.Create(start, end));
            }

            protected override void OnException(Exception ex, int threadId) { Errors.Add(ex); }
        }

        [Fact]
        public void SplitsTheDataIntoOneRangeAThread()
        {
            var p = new Ranges(4);
            p.Init();
            p.Process(new int[10]);
            p.Stop();

            // Ten items over four threads: 10 / 4 is 2 with 2 left over, so the first two ranges
            // get 3 items and the others 2, with the end exclusive. Sorting is needed because
            // threads add their ranges in any order.
            Assert.Equal(new[] { Tuple.Create(0, 3), Tuple.Create(3, 6), Tuple.Create(6, 8), Tuple.Create(8, 10) }, p.Seen.OrderBy(r => r.Item1));
        }

        [Fact]
        public void ChecksItsStateAndPassesChunkErrorsOn()
        {
            Assert.Throws<ArgumentException>(() => new Ranges(65));
            var p = new Ranges(2);
            Assert.Throws<InvalidOperationException>(() => p.Process(new int[1]));

            p.Init();
            // With two threads and two items, each thread gets one index, yet both check data[0],
            // so both chunks throw. OnException collects the errors, Process does not throw, and
            // the next call still adds two ranges for its three items.
            p.Process(new[] { -1, 0 });
            p.Process(new[] { 1, 2, 3 });
            p.Stop();
            Assert.Equal(2, p.Errors.Count(e => e is FormatException));
            Assert.Equal(2, p.Seen.Count);
            Assert.Throws<InvalidOperationException>(() => p.Process(new int[1]));
        }
    }

    public class ThreadedTimeMonitorTests
    {
        [Fact]
        public void RaisesElapsedEveryPeriodUntilStopped()
        {
            var monitor = new ThreadedTimeMonitor();
            var ticks = 0;
            // Incremented with Interlocked because the handler may run on a thread other than the
            // one polling ticks.
            monitor.Elapsed += (s, a) => Interlocked.Increment(ref ticks);
            monitor.Start(5);

            Assert.True(Wait.Until(() => ticks >= 3));
            monitor.Stop();
        }
    }

    public class RequestProcessorTests
    {
        class Stream : IRequestSteram<string>
        {
            public readonly BlockingCollection<string> Requests = new BlockingCollection<string>();

            public string Next(int timeout)
            {
                string request;
                // TryTake leaves request null on timeout, so Next returns null when no request
                // arrives in time.
                Requests.TryTake(out request, timeout);
                return request;
            }

            public void Close(bool completeAllRequests) { Requests.CompleteAdding(); }
        }

        class Processor : RequestProcessor<string>
        {
            public readonly ConcurrentBag<string> Done = new ConcurrentBag<string>();

            public Processor(Stream stream) : base(stream) { }

            protected override void ProcessRequest(string request)
            {
                if (request == "bad")
                    throw new FormatException();
                Done.Add(request);
            }
        }

        [Fact]
        public void WorkersProcessRequestsUntilClosed()
        {
            var stream = new Stream();
            var processor = new Processor(stream);
            // Requests are queued after the processor is built, so its workers take them without a
            // separate start call, and the failing "bad" request does not stop the rest.
            foreach (var r in new[] { "a", "bad", "b", "c" })
                stream.Requests.Add(r);

            Assert.True(Wait.Until(() => processor.Done.Count == 3 && stream.Requests.Count == 0));
            processor.Close(true);
            Assert.Equal(new[] { "a", "b", "c" }, processor.Done.OrderBy(r => r));
        }
    }
}
