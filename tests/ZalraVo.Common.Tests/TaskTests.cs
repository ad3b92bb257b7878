/*
 * Checks the threading helpers. SerialTaskProcessor runs queued items one by one on a worker, and
 * the WorkerPool alias runs BasicTask objects and keeps their results and faults. TaskSerializer
 * orders tasks that share resource names, and Coroutine drives an iterator of tasks to a result.
 * Wait.Until polls a condition for tests that cannot block on a task.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZalraVo.Common.Tasks;
using ZalraVo.Common.Threading;
using Xunit;
using WorkerPool = ZalraVo.Common.Threading.TaskScheduler;

namespace ZalraVo.Common.Tests
{
    static class Wait
    {
        public const int Long = 5000;

        /// <summary>
        /// Checks the condition every 2 ms and returns false once ms have passed, so a stuck test
        /// fails instead of hanging.
        /// </summary>
        public static bool Until(Func<bool> condition, int ms = Long)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(2);
            }
            return true;
        }
    }

    public class SerialTaskProcessorTests
    {
        class Recorder : SerialTaskProcessor<int>
        {
            public readonly List<int> Done = new List<int>();
            /// <summary>
            /// Starts open; a test resets it to block ExecuteTask on the worker.
            /// </summary>
            public readonly ManualResetEvent Gate = new ManualResetEvent(true);

            public Recorder() : base(10) { }

            protected override void ExecuteTask(int task)
            {
                Gate.WaitOne();
                Done.Add(task);
            }
        }

        [Fact]
        public void RunsQueuedTasksInOrderAndDrainsOnClose()
        {
            var p = new Recorder();
            foreach (var i in Enumerable.Range(1, 5))
                p.Enqueue(i);
            // Closing with enough time lets every queued item finish, in order.
            p.Close(Wait.Long);

            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, p.Done);
        }

        [Fact]
        public void CloseAbortsAStuckWorkerAndThrows()
        {
            var p = new Recorder();
            p.Gate.Reset();
            p.Enqueue(1);

            // The worker is blocked on the closed gate, so Close(50) times out with
            // TimeoutException and nothing is recorded.
            Assert.Throws<TimeoutException>(() => p.Close(50));
            Assert.Empty(p.Done);
        }

        class Failing : Recorder
        {
            protected override void ExecuteTask(int task)
            {
                if (task < 0) throw new InvalidOperationException("task");
                base.ExecuteTask(task);
            }
        }

        [Fact]
        public void AnInvalidOperationInATaskDoesNotStopTheWorker()
        {
            var p = new Failing();
            p.Enqueue(-1);
            p.Enqueue(2);
            // The InvalidOperationException from -1 does not stop the worker, which goes on to run
            // 2.
            p.Close(Wait.Long);

            Assert.Equal(new[] { 2 }, p.Done);
        }
    }

    public class TaskSchedulerTests
    {
        [Fact]
        public void WorkersRunTasksAndKeepTheirResultsAndFaults()
        {
            var pool = new WorkerPool(2);
            var plain = new BasicActionTask(c => (object)((int)c.Param + 1), 1);
            var typed = new BasicActionTask<int, int>(c => c.Param * 2, 21);
            var param = new BasicActionTask<string>(c => c.Param.ToUpper(), "abc");
            var failing = new BasicActionTask(c => { throw new ArgumentException("bad"); });
            foreach (var t in new BasicTask[] { plain, typed, param, failing })
                pool.Enqeueu(t);
            // A graceful close waits for all four tasks before the results are read.
            pool.Close(gracefulClose: true, timeout: Wait.Long);

            // Results are read through the context interfaces: 1 + 1 = 2, 21 * 2 = 42 and abc
            // upper-cased. The failing task keeps its ArgumentException in TaskFault, and
            // RethrowException throws it again.
            Assert.Equal(2, ((IBasicTaskContext)plain).Result);
            Assert.Equal(42, ((IBasicTaskContext<int, int>)typed).Result);
            Assert.Equal("ABC", ((IBasicTaskContext)param).Result);
            Assert.IsType<ArgumentException>(failing.TaskFault);
            Assert.Throws<ArgumentException>(() => failing.RethrowException());
        }

        [Fact]
        public void RejectsNoThreadsAndAFullQueue()
        {
            Assert.Throws<ArgumentException>(() => new WorkerPool(0));

            var gate = new ManualResetEvent(false);
            var started = new ManualResetEvent(false);
            using (var pool = new WorkerPool(1, maxQueueSize: 1))
            {
                pool.Enqeueu(new BasicActionTask(c => { started.Set(); gate.WaitOne(); }));
                // Waiting for started makes sure the first task has left the queue, so the second
                // fills the single slot and the third overflows. Without this wait, the second
                // task could be the one to overflow.
                Assert.True(started.WaitOne(Wait.Long));
                pool.Enqeueu(new BasicActionTask(c => { }));

                Assert.Throws<QueueOverflowException>(() => pool.Enqeueu(new BasicActionTask(c => { })));
                // Opening the gate lets the running task end, so disposing the pool can finish.
                gate.Set();
            }
        }
    }

    public class TaskSerializerTests
    {
        [Fact]
        public void TasksOnOneResourceRunInTurnAndOthersRunBeside()
        {
            var serializer = new TaskSerializer(4);
            var gate = new ManualResetEventSlim();
            var log = new ConcurrentQueue<string>();

            // a1 holds resource A until the gate opens, so a2 and the task needing A and B wait
            // behind it. Meanwhile the task on C and its continuation run at once, and the log
            // order checks both.
            var a1 = serializer.StartTask(() => { gate.Wait(); log.Enqueue("a1"); }, "A");
            var a2 = serializer.StartTask(() => log.Enqueue("a2"), "A");
            var ab = serializer.StartTask(p => log.Enqueue((string)p), "ab", "A", "B");
            var b = serializer.StartTask(() => log.Enqueue("b"), "C");
            var after = serializer.ContinueWith(b, () => log.Enqueue("after b"));

            Assert.True(after.Wait(Wait.Long));
            Assert.False(a2.IsCompleted);
            gate.Set();
            Assert.True(Task.WaitAll(new[] { a1, a2, ab }, Wait.Long));
            Assert.Equal(new[] { "b", "after b", "a1", "a2", "ab" }, log);
            // A null resource name must end in ArgumentNullException.
            Assert.ThrowsAsync<ArgumentNullException>(() => serializer.StartTask(() => { }, "A", null)).Wait();
        }
    }

    public class CoroutineTests
    {
        /// <summary>
        /// Each yielded task completes before the iterator resumes, so step.Result is ready: 41 + 1
        /// = 42 is logged and set as the coroutine's result.
        /// </summary>
        static IEnumerable<Task> Steps(List<int> log)
        {
            yield return Coroutine.NextTask(() => log.Add(1));
            var step = (Task<int>)Coroutine.NextTask(() => 41);
            yield return step;
            log.Add(step.Result + 1);
            Coroutine.SetResult(step.Result + 1);
        }

        [Fact]
        public void StepsRunInTurnAndTheResultIsDelivered()
        {
            var log = new List<int>();
            var task = Coroutine.Start<int>(Steps(log));

            Assert.True(task.Wait(Wait.Long));
            Assert.Equal(42, task.Result);
            Assert.Equal(new[] { 1, 42 }, log);
        }

        static IEnumerable<Task> Failing()
        {
            var step = Coroutine.NextTask(() => { throw new FormatException(); });
            yield return step;
            step.Wait();
        }

        static IEnumerable<Task> Cancelling(CancellationTokenSource source)
        {
            yield return Coroutine.NextTask(() => source.Cancel());
        }

        static IEnumerable<Task> WrongResult()
        {
            Coroutine.SetResult("text");
            yield break;
        }

        [Fact]
        public void AFailedStepFaultsACancelCancelsAndAWrongResultTypeFaults()
        {
            var failed = Coroutine.Start(Failing());
            var source = new CancellationTokenSource();
            var cancelled = Coroutine.Start(Cancelling(source), source.Token);
            var wrong = Coroutine.Start<int>(WrongResult());

            // The coroutine's task faults with the step's FormatException as its inner exception.
            Assert.IsType<FormatException>(Assert.Throws<AggregateException>(() => failed.Wait(Wait.Long)).InnerException);
            Assert.True(Wait.Until(() => cancelled.IsCompleted));
            // Cancelling the token from inside a step ends the coroutine as canceled.
            Assert.True(cancelled.IsCanceled);
            // Starting another coroutine with the already cancelled token also ends canceled.
            var late = Coroutine.Start(Cancelling(source), source.Token);
            Assert.True(Wait.Until(() => late.IsCanceled));
            // A string result for a coroutine started with Start<int> faults it with
            // InvalidCastException.
            Assert.IsType<InvalidCastException>(Assert.Throws<AggregateException>(() => wrong.Wait(Wait.Long)).InnerException);
        }

        static IEnumerable<Task> Scheduled(List<System.Threading.Tasks.TaskScheduler> seen)
        {
            seen.Add(System.Threading.Tasks.TaskScheduler.Current);
            yield break;
        }

        [Fact]
        public void AContinuationStartsOnItsFactorysScheduler()
        {
            // Recording TaskScheduler.Current inside the body shows that both AddContinuation
            // overloads run it on the factory's exclusive scheduler.
            var scheduler = new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler;
            var factory = new TaskFactory(scheduler);
            var seen = new List<System.Threading.Tasks.TaskScheduler>();

            Assert.True(Coroutine.AddContinuation(Task.FromResult(0), Scheduled(seen), factory).Wait(Wait.Long));
            Assert.True(Coroutine.AddContinuation(Task.FromResult(0), t => Scheduled(seen), factory).Wait(Wait.Long));
            Assert.Equal(new[] { scheduler, scheduler }, seen);
        }
    }
}
