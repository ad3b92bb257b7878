/*
 * Runs the same thread function on count dedicated threads, giving each thread its own
 * HostedThreadToken. Stopping is cooperative: Stop sets flags on the tokens that the function is
 * expected to poll, can wait for every function to report completion, then joins each thread and
 * aborts any that outlive the timeout. A host can be started again after Stop, since Stop clears
 * the thread and token arrays.
 */
using System;
using System.Linq;
using System.Threading;

namespace ZalraVo.Common.Threading
{
    public class ThreadHost
    {
        private object _startStopLock = new object();
        private Thread[] hostedThreads;
        private HostedThreadToken[] tokens;
        private int count;

        public ThreadHost(int count = 1)
        {
            if (count <= 0)
                throw new ArgumentException("count");

            this.count = count;
        }

        public void Start(Action<HostedThreadToken> threadFunc)
        {
            if (threadFunc == null)
                throw new ArgumentNullException("threadFunc");

            lock (_startStopLock)
            {
                // A non-null array means Start has run without a matching Stop; Stop resets it to
                // null.
                if (hostedThreads != null)
                    throw new InvalidOperationException("Host has been already started.");

                hostedThreads = new Thread[count];
                tokens = new HostedThreadToken[count];

                for (int i = 0; i < count; i++)
                {
                    HostedThreadToken token = new HostedThreadToken(threadFunc);
                    Thread t = new Thread(InvokeThreadFunc);
                    t.Start(token);
                    hostedThreads[i] = t;
                    tokens[i] = token;
                }
            }
        }

        private void InvokeThreadFunc(object state)
        {
            HostedThreadToken token = (HostedThreadToken)state;
            token.ThreadFunc(token);
            // The completion event is set only when threadFunc returns normally; if it throws, the
            // event stays unset.
            token.SetCompleted();
        }

        public void Stop(bool completeWork = false, int timeout = 0)
        {
            lock (_startStopLock)
            {
                if (hostedThreads == null)
                    return;

                // Completion-required is set on every token before any token's stop flag is
                // raised.
                if (completeWork)
                    foreach (var t in tokens)
                        t.IsCompletionRequired = true;

                foreach (var t in tokens)
                    t.IsStopRequested = true;

                if (completeWork)
                {
                    WaitHandle[] waitHandles = tokens.Select(t => t.CompletedEvent).ToArray();
                    // WaitAll has no timeout here, so Stop blocks until every function has
                    // returned. WaitAll also accepts at most 64 handles, so a count above 64 makes
                    // it throw.
                    WaitHandle.WaitAll(waitHandles);
                }

                foreach (var t in hostedThreads)
                {
                    // The timeout applies to each thread separately; 0 or less joins without
                    // limit.
                    if (timeout > 0)
                    {
                        if (!t.Join(timeout))
                            t.Abort();
                    }
                    else
                        t.Join();
                }

                hostedThreads = null;
                tokens = null;
            }
        }
    }

    public class HostedThreadToken
    {
        #region Fields (1) 

        private ManualResetEvent completedEvent = new ManualResetEvent(false);

        #endregion Fields 

        #region Constructors (1) 

        internal HostedThreadToken(Action<HostedThreadToken> threadFunc)
        {
            ThreadFunc = threadFunc;
        }

        #endregion Constructors 

        #region Properties (4) 

        public bool IsStopRequested { get; internal set; }

        public bool IsCompletionRequired { get; internal set; }

        internal WaitHandle CompletedEvent { get { return completedEvent; } }

        internal Action<HostedThreadToken> ThreadFunc { get; set; }

        #endregion Properties 

        #region Methods (1) 

        public void SetCompleted()
        {
            completedEvent.Set();
        }

        #endregion Methods 
    }
}
