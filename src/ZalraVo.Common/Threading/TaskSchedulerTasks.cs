/*
 * Defines the task objects the TaskScheduler runs. BasicTask is both the runnable task and the
 * context handed to its own body: it carries the parameter and result, and its explicit
 * IBasicTask.DoTask stores any exception in TaskFault instead of letting it reach the scheduler.
 * The BasicActionTask variants wrap a Func or an Action as that body, the generic ones exposing
 * Param and Result through typed interfaces. QueueOverflowException reports a full scheduler
 * queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ZalraVo.Common.Threading
{
    public abstract class BasicTask : IBasicTask, IBasicTaskContext
    {
        protected Exception ex;
        protected object result;
        protected object param;

        public BasicTask(object param = null)
        {
            ex = null;
            result = null;
            this.param = param;
        }

        /// <summary>
        /// Lets a caller surface a stored failure after the task has run; does nothing when the
        /// task succeeded or has not run yet.
        /// </summary>
        public void RethrowException()
        {
            if (ex != null)
                throw ex;
        }

        public Exception TaskFault { get { return ex; } }

        object IBasicTaskContext.Param { get { return param; } }

        object IBasicTaskContext.Result { get { return result; } set { result = value; } }

        /// <summary>
        /// Because the exception is stored here, the scheduler's OnTaskException handlers never see
        /// failures of BasicTask-derived tasks.
        /// </summary>
        void IBasicTask.DoTask()
        {
            try
            {
                DoTask(this);
            }
            catch (Exception exception)
            {
                ex = exception;
            }
        }

        protected abstract void DoTask(IBasicTaskContext context);
    }

    public class BasicActionTask : BasicTask
    {
        Func<IBasicTaskContext, object> funcTaskDefinition;
        Action<IBasicTaskContext> actionTaskDefinition;

        public BasicActionTask(Func<IBasicTaskContext, object> taskDefinition, object param = null)
            : base(param)
        {
            funcTaskDefinition = taskDefinition;
            actionTaskDefinition = null;
        }

        public BasicActionTask(Action<IBasicTaskContext> taskDefinition, object param = null)
            : base(param)
        {
            funcTaskDefinition = null;
            actionTaskDefinition = taskDefinition;
        }

        /// <summary>
        /// The constructors set exactly one of the two delegates. A Func's return value becomes the
        /// Result; an Action must set Result itself through the context if it needs one. If the
        /// supplied delegate is null, nothing runs.
        /// </summary>
        protected override void DoTask(IBasicTaskContext context)
        {
            if (funcTaskDefinition != null)
                result = funcTaskDefinition(context);
            if (actionTaskDefinition != null)
                actionTaskDefinition(context);
        }
    }

    public class BasicActionTask<P> : BasicTask, IBasicTaskContext<P, object>
    {
        Func<IBasicTaskContext<P, object>, object> funcTaskDefinition;
        Action<IBasicTaskContext<P, object>> actionTaskDefinition;

        public BasicActionTask(Func<IBasicTaskContext<P, object>, object> taskDefinition, object param = null)
            : base(param)
        {
            funcTaskDefinition = taskDefinition;
            actionTaskDefinition = null;
        }

        public BasicActionTask(Action<IBasicTaskContext<P, object>> taskDefinition, object param = null)
            : base(param)
        {
            funcTaskDefinition = null;
            actionTaskDefinition = taskDefinition;
        }

        /// <summary>
        /// BasicTask passes itself as the context, so this is the same object, seen through the
        /// typed interface.
        /// </summary>
        protected override void DoTask(IBasicTaskContext context)
        {
            if (funcTaskDefinition != null)
                result = funcTaskDefinition(this);
            if (actionTaskDefinition != null)
                actionTaskDefinition(this);
        }

        /// <summary>
        /// The parameter is stored as object, so it must be a P (or null when P is a reference
        /// type), or reading Param throws InvalidCastException.
        /// </summary>
        P IBasicTaskContext<P, object>.Param { get { return (P)param; } }

        object IBasicTaskContext<P, object>.Result { get { return result; } set { result = value; } }
    }

    public class BasicActionTask<P, R> : BasicTask, IBasicTaskContext<P, R>
    {
        Func<IBasicTaskContext<P, R>, R> funcTaskDefinition;
        Action<IBasicTaskContext<P, R>> actionTaskDefinition;

        public BasicActionTask(Func<IBasicTaskContext<P, R>, R> taskDefinition, P param)
            : base(param)
        {
            funcTaskDefinition = taskDefinition;
            actionTaskDefinition = null;
        }

        public BasicActionTask(Action<IBasicTaskContext<P, R>> taskDefinition, P param)
            : base(param)
        {
            funcTaskDefinition = null;
            actionTaskDefinition = taskDefinition;
        }

        protected override void DoTask(IBasicTaskContext context)
        {
            if (funcTaskDefinition != null)
                result = funcTaskDefinition(this);
            if (actionTaskDefinition != null)
                actionTaskDefinition(this);
        }

        P IBasicTaskContext<P, R>.Param { get { return (P)param; } }

        /// <summary>
        /// Result is cast back to R on read; until a Func has run or the body has set it, the
        /// stored value is null.
        /// </summary>
        R IBasicTaskContext<P, R>.Result { get { return (R)result; } set { result = value; } }
    }


    public class QueueOverflowException : Exception
    {
        public QueueOverflowException()
            : base("Queue Overflow")
        {
        }
    }
}
