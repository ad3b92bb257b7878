/*
 * Runs an iterator of tasks as a chain of steps. Each yielded task gets a continuation that
 * resumes the iterator on the coroutine's scheduler. When the iterator ends, the coroutine's
 * TaskCompletionSource is completed with a result, a cancellation or an exception. Coroutine holds
 * the enumerator, factory and token and drives the stepping, while Coroutine<T> owns the
 * completion source and the result. While a step runs, a thread-local points at the running
 * coroutine, so the iterator body can reach NextTask, SetResult and the token through static
 * members; the extension classes only forward to Start and AddContinuation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZalraVo.Common.Tasks
{
    /// <summary>
    /// The core engine of the fake async. 
    /// It creates base a Task object as a completion source and provides the CoroutineMoveNext callback that moves to the next coroutine step.
    /// </summary>
    public abstract class Coroutine
    {
        /// <summary>
        /// Stays null when the constructor gets a null sequence; the factory-func AddContinuation
        /// overloads fill it just before the first step.
        /// </summary>
        private IEnumerator<Task> stepEnumerator;

        public Coroutine(IEnumerable<Task> coroutineEnumerable, TaskFactory factory = null)
            : this(coroutineEnumerable, CancellationToken.None, factory)
        {
        }

        public Coroutine(IEnumerable<Task> coroutineEnumerable, CancellationToken cancelToken, TaskFactory factory = null)
        {
            if (coroutineEnumerable != null)
                stepEnumerator = coroutineEnumerable.GetEnumerator();

            Factory = factory;
            CancelToken = cancelToken;

            // Task.Factory has a null Scheduler, so GetScheduler then falls back to
            // TaskScheduler.Current.
            if (Factory == null)
                Factory = Task.Factory;
        }

        public TaskFactory Factory { get; private set; }
        public CancellationToken CancelToken { get; private set; }

        /// <summary>
        /// Points at the coroutine whose step is running on this thread. It is set at the start of
        /// MoveNextInternal and cleared at its end, so Current is null outside a step and the
        /// static helpers below work only from inside an iterator body.
        /// </summary>
        private static readonly ThreadLocal<Coroutine> current = new ThreadLocal<Coroutine>();
        public static Coroutine Current { get { return current.Value; } }

        public static CancellationToken CurrentCancelToken { get { return Current.CancelToken; } }

        /// <summary>
        /// Wraps the sequence in a Coroutine&lt;object&gt; and queues its first step. The returned
        /// task finishes only after the whole iterator has run.
        /// </summary>
        public static Task Start(IEnumerable<Task> coroutineEnumerable, CancellationToken cancelToken, TaskFactory factory = null)
        {
            var coro = new Coroutine<object>(coroutineEnumerable, cancelToken, factory);
            coro.Start();
            return coro.Task;
        }

        public static Task<T> Start<T>(IEnumerable<Task> coroutineEnumerable, CancellationToken cancelToken, TaskFactory factory = null)
        {
            var coro = new Coroutine<T>(coroutineEnumerable, cancelToken, factory);
            coro.Start();
            return coro.Task;
        }

        public static Task Start(IEnumerable<Task> coroutineEnumerable, TaskFactory factory = null) { return Start(coroutineEnumerable, CancellationToken.None, factory); }
        public static Task<T> Start<T>(IEnumerable<Task> coroutineEnumerable, TaskFactory factory = null) { return Start<T>(coroutineEnumerable, CancellationToken.None, factory); }

        /// <summary>
        /// The coroutine is built now, but its first step runs only when the antecedent finishes,
        /// whatever its outcome, because the continuation uses no options. A fault in the
        /// antecedent reaches the returned task only if the iterator reads it, and no token is
        /// given.
        /// </summary>
        public static Task AddContinuation(Task task, IEnumerable<Task> coroutineEnumerable, TaskFactory factory = null)
        {
            var targetCoro = new Coroutine<object>(coroutineEnumerable, CancellationToken.None, factory);
            task.ContinueWith(t => targetCoro.MoveNextInternal(), CancellationToken.None, TaskContinuationOptions.None, targetCoro.GetScheduler());
            return targetCoro.Task;
        }

        public static Task<T> AddContinuation<T>(Task task, IEnumerable<Task> coroutineEnumerable, TaskFactory factory = null)
        {
            var targetCoro = new Coroutine<T>(coroutineEnumerable, CancellationToken.None, factory);
            task.ContinueWith(t => targetCoro.MoveNextInternal(), CancellationToken.None, TaskContinuationOptions.None, targetCoro.GetScheduler());
            return targetCoro.Task;
        }

        /// <summary>
        /// The sequence is created only once the antecedent is done, and that task is passed in so
        /// the iterator can read it. An exception thrown while creating the sequence faults the
        /// returned task through CreateAndMoveNextInternal.
        /// </summary>
        public static Task AddContinuation(Task task, Func<Task, IEnumerable<Task>> coroutineFactoryFunc, TaskFactory factory = null)
        {
            var targetCoro = new Coroutine<object>(null, CancellationToken.None, factory);
            task.ContinueWith(t => targetCoro.CreateAndMoveNextInternal(() => coroutineFactoryFunc.Invoke(t)), CancellationToken.None, TaskContinuationOptions.None, targetCoro.GetScheduler());
            return targetCoro.Task;
        }

        public static Task<T> AddContinuation<T>(Task task, Func<Task, IEnumerable<Task>> coroutineFactoryFunc, TaskFactory factory = null)
        {
            var targetCoro = new Coroutine<T>(null, CancellationToken.None, factory);
            task.ContinueWith(t => targetCoro.CreateAndMoveNextInternal(() => coroutineFactoryFunc.Invoke(t)), CancellationToken.None, TaskContinuationOptions.None, targetCoro.GetScheduler());
            return targetCoro.Task;
        }

        /// <summary>
        /// Starts work with the current coroutine's factory, token and scheduler; the returned task
        /// is what the iterator yields. Outside a step Current is null, so this throws
        /// NullReferenceException.
        /// </summary>
        public static Task NextTask(Action task, TaskCreationOptions options = TaskCreationOptions.None)
        {
            return Current.Factory.StartNew(task, Current.CancelToken, options, Current.GetScheduler());
        }

        public static Task NextTask<T>(Func<T> task, TaskCreationOptions options = TaskCreationOptions.None)
        {
            return Current.Factory.StartNew(task, Current.CancelToken, options, Current.GetScheduler());
        }

        /// <summary>
        /// T must match the coroutine's own type argument. A coroutine from the non-generic Start
        /// is a Coroutine&lt;object&gt;, so SetResult&lt;int&gt; there throws InvalidCastException
        /// inside the iterator; MoveNextInternal catches it and stores it as the coroutine's fault.
        /// The value is published only when the iterator ends.
        /// </summary>
        public static void SetResult<T>(T result)
        {
            ((Coroutine<T>)Current).Result = result;
        }

        /// <summary>
        /// The first step is queued with the coroutine's token. If that token is canceled before
        /// the step task runs, the task ends canceled and MoveNextInternal never runs, so the
        /// OnlyOnCanceled continuation marks the coroutine canceled.
        /// </summary>
        public void Start(TaskCreationOptions options = TaskCreationOptions.None)
        {
            Factory.StartNew(MoveNextInternal, CancelToken, options, GetScheduler())
                .ContinueWith(t => SetCanceled(), TaskContinuationOptions.OnlyOnCanceled);
        }

        public void Continue(Task taskToContinue, TaskContinuationOptions options = TaskContinuationOptions.None)
        {
            taskToContinue.ContinueWith(t => MoveNextInternal(), CancellationToken.None, options, GetScheduler());
        }

        /// <summary>
        /// Factory.Scheduler is null for the default factory. TaskScheduler.Current is read at call
        /// time, so inside a step it is the scheduler that step runs on.
        /// </summary>
        private TaskScheduler GetScheduler()
        {
            return Factory.Scheduler ?? TaskScheduler.Current;
        }

        /// <summary>
        /// MoveNextInternal catches its own failures, so this catch only sees exceptions from
        /// factoryFunc or GetEnumerator.
        /// </summary>
        private void CreateAndMoveNextInternal(Func<IEnumerable<Task>> factoryFunc)
        {
            try
            {
                stepEnumerator = factoryFunc().GetEnumerator();
                MoveNextInternal();
            }
            catch (Exception ex)
            {
                SetException(ex);
            }
        }

        /// <summary>
        /// Advances the iterator once: the iterator body runs inside stepEnumerator.MoveNext and
        /// null yields are skipped. The first non-null task gets a continuation that calls back
        /// here, so each step runs in its own callback rather than a loop. The step's outcome is
        /// not inspected; a faulted or canceled step just resumes the iterator, which must check it
        /// itself.
        /// </summary>
        private Coroutine MoveNextInternal()
        {
            current.Value = this;

            try
            {
                Task step = null;
                while (stepEnumerator.MoveNext())
                {
                    step = stepEnumerator.Current;
                    if (step != null)
                        break;
                }

                if (step != null)
                    step.ContinueWith(Current.MoveNextInternal, CancellationToken.None, TaskContinuationOptions.None, Current.GetScheduler());
                else
                {
                    // The token is checked only after the iterator runs out. A cancel requested
                    // mid-run does not stop stepping unless a step throws TaskCanceledException.
                    if (!CancelToken.IsCancellationRequested)
                        SetResult();
                    else
                        SetCanceled();
                }
            }
            catch (TaskCanceledException)
            {
                SetCanceled();
            }
            catch (AggregateException ex)
            {
                // Such as one raised by Wait or Result on a faulted step inside the iterator. For
                // example, an aggregate wrapping an aggregate wrapping an IOException faults the
                // coroutine with the IOException itself.
                SetException(ex.FlattenAsPossible());
            }
            catch (Exception ex)
            {
                SetException(ex);
            }

            // All exceptions are caught above, so this runs on every path and a pooled thread does
            // not keep pointing at this coroutine.
            current.Value = null;

            return this;
        }

        /// <summary>
        /// Takes the Task parameter so the method group matches ContinueWith's Func&lt;Task,
        /// TResult&gt;; the antecedent is ignored.
        /// </summary>
        private Coroutine MoveNextInternal(Task parentTask)
        {
            return MoveNextInternal();
        }

        protected abstract void SetResult();
        protected abstract void SetCanceled();
        protected abstract void SetException(Exception ex);
    }

    /// <summary>
    /// Provides a result assignable by the caller.
    /// </summary>
    public class Coroutine<T> : Coroutine
    {
        /// <summary>
        /// Completed once by SetResult, SetCanceled or SetException, each called from the base
        /// class.
        /// </summary>
        private System.Threading.Tasks.TaskCompletionSource<T> coroutineCompletionSrc = new System.Threading.Tasks.TaskCompletionSource<T>();

        public Task<T> Task { get { return coroutineCompletionSrc.Task; } }

        public Coroutine(IEnumerable<Task> coroutineEnumerable, TaskFactory factory = null)
            : this(coroutineEnumerable, CancellationToken.None, factory)
        {
        }

        public Coroutine(IEnumerable<Task> coroutineEnumerable, CancellationToken cancelToken, TaskFactory factory = null)
            :base(coroutineEnumerable, cancelToken, factory)
        {

        }

        /// <summary>
        /// Set by the iterator, for example through Coroutine.SetResult, and copied into the task
        /// when the iterator ends. It stays default(T) if never set.
        /// </summary>
        public T Result { get; set; }

        protected override void SetCanceled()
        {
            coroutineCompletionSrc.SetCanceled();
        }

        protected override void SetException(Exception ex)
        {
            coroutineCompletionSrc.SetException(ex);
        }

        protected override void SetResult()
        {
            coroutineCompletionSrc.SetResult(Result);
        }
    }
}

namespace System.Threading.Tasks // put it into Tasks namespace to get an intelisense hint for the Coroutine.Start
{
    public static class CoroutineTaskExt
    {
        /// <summary>
        /// The func is invoked at once on the calling thread. For an iterator method that only
        /// creates the sequence, and its body starts in the first queued step.
        /// </summary>
        public static Task StartCoroutine(this TaskFactory factory, Func<IEnumerable<Task>> coroutineFunc)
        {
            return ZalraVo.Common.Tasks.Coroutine.Start(coroutineFunc.Invoke(), factory);
        }

        public static Task<T> StartCoroutine<T>(this TaskFactory factory, Func<IEnumerable<Task>> coroutineFunc)
        {
            return ZalraVo.Common.Tasks.Coroutine.Start<T>(coroutineFunc.Invoke(), factory);
        }

        public static Task StartCoroutine(this TaskFactory factory, IEnumerable<Task> coroutineEnumerable)
        {
            return ZalraVo.Common.Tasks.Coroutine.Start(coroutineEnumerable, factory);
        }

        public static Task<T> StartCoroutine<T>(this TaskFactory factory, IEnumerable<Task> coroutineEnumerable)
        {
            return ZalraVo.Common.Tasks.Coroutine.Start<T>(coroutineEnumerable, factory);
        }

        /// <summary>
        /// These resolve as extensions because Task's own ContinueWith has no overload taking a
        /// sequence or a sequence factory.
        /// </summary>
        public static Task ContinueWith(this Task task, IEnumerable<Task> coroutineEnumerable, TaskFactory factory = null)
        {
            return ZalraVo.Common.Tasks.Coroutine.AddContinuation(task, coroutineEnumerable, factory);
        }

        public static Task<T> ContinueWith<T>(this Task task, IEnumerable<Task> coroutineEnumerable, TaskFactory factory = null)
        {
            return ZalraVo.Common.Tasks.Coroutine.AddContinuation<T>(task, coroutineEnumerable, factory);
        }

        public static Task ContinueWith(this Task task, Func<Task, IEnumerable<Task>> coroutineFactoryFunc, TaskFactory factory = null)
        {
            return ZalraVo.Common.Tasks.Coroutine.AddContinuation(task, coroutineFactoryFunc, factory);
        }

        public static Task<T> ContinueWith<T>(this Task task, Func<Task, IEnumerable<Task>> coroutineFactoryFunc, TaskFactory factory = null)
        {
            return ZalraVo.Common.Tasks.Coroutine.AddContinuation<T>(task, coroutineFactoryFunc, factory);
        }
    }
}

namespace System
{
    public static class TaskExceptionHelper
    {
        /// <summary>
        /// Flatten AggregateException if possible.
        /// If inner exceptions count == 1 then return inner exetion.
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <returns>Shortest exception path possible</returns>
        public static Exception FlattenAsPossible(this Exception ex)
        {
            var ae = ex as AggregateException;
            if (ae != null)
                return ae.FlattenAsPossible();

            return ex;
        }

        /// <summary>
        /// Flatten AggregateException if possible.
        /// If inner exceptions count == 1 then return inner exetion.
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <returns>Shortest exception path possible</returns>
        public static Exception FlattenAsPossible(this AggregateException ex)
        {
            // Flatten lifts nested aggregates into one list, so
            // AggregateException(AggregateException(x)) becomes a one-item list and x is returned.
            // With two or more inner exceptions, the flattened aggregate is kept.
            ex = ex.Flatten();
            if (ex.InnerExceptions.Count == 1)
                return ex.InnerExceptions[0];

            return ex;
        }
    }
}
