/*
 * Declares task contracts: a runnable task, untyped and typed parameter/result contexts, and a
 * source that hands out the next task and can be closed.
 */
namespace ZalraVo.Common.Threading
{
    public interface IBasicTask
    {
        void DoTask();
    }

    public interface IBasicTaskContext
    {
        object Param { get; }
        object Result { get; set; }
    }

    public interface IBasicTaskContext<P, R>
    {
        P Param { get; }
        R Result { get; set; }
    }

    public interface ITaskSource
    {
        IBasicTask Next { get; }

        void Close();
    }
}
