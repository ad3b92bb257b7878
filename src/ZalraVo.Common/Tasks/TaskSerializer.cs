/*
 * Orders tasks by the resource keys they name. Each key maps to the last task scheduled with it,
 * so a new task starts only after the latest tasks of all its keys complete, and it then becomes
 * the latest for each of them. Tasks with no shared keys run concurrently on the scheduler, which
 * by default is the concurrent side of a pair capped at the processor count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZalraVo.Common.Tasks
{
    public class TaskSerializer
    {
        private TaskScheduler scheduler;
        private TaskFactory factory;

        public TaskSerializer()
            : this(maxDegreeOfParallelism: Environment.ProcessorCount)
        {
        }

        public TaskSerializer(int maxDegreeOfParallelism)
            : this(new ConcurrentExclusiveSchedulerPair(TaskScheduler.Default, maxDegreeOfParallelism).ConcurrentScheduler)
        {
        }

        public TaskSerializer(TaskScheduler scheduler)
        {
            this.scheduler = scheduler;
            this.factory = new TaskFactory(scheduler);
        }

        public Task StartTask(Action taskAction, params object[] lockResources)
        {
            return ScheduleTask(
                dependencyTaskFactoryFunc: (d) => factory.ContinueWhenAll(d, _ => taskAction()),
                noDependencyTaskFactoryFunc: () => factory.StartNew(taskAction),
                taskToContinue: null,
                lockResources: lockResources
                );
        }

        public Task StartTask(Action<object> taskAction, object taskParam, params object[] lockResources)
        {
            return ScheduleTask(
               dependencyTaskFactoryFunc: (d) => factory.ContinueWhenAll(d, _ => taskAction(taskParam)),
               noDependencyTaskFactoryFunc: () => factory.StartNew(taskAction, taskParam),
               taskToContinue: null,
               lockResources: lockResources
               );
        }

        public Task ContinueWith(Task task, Action continuationAction, params object[] lockResources)
        {
            return ScheduleTask(
                dependencyTaskFactoryFunc: (d) => factory.ContinueWhenAll(d, _ => continuationAction()),
                noDependencyTaskFactoryFunc: null,
                taskToContinue: task,
                lockResources: lockResources
                );
        }
        
        /// <summary>
        /// Maps each key to its most recent task. Entries are overwritten, never removed, and are
        /// only touched under a lock on this dictionary.
        /// </summary>
        private Dictionary<object, Task> resxLock = new Dictionary<object, Task>();

        /// <summary>
        /// StartTask(a, "x"), then StartTask(b, "y"), then StartTask(c, "x", "y") makes c wait for
        /// a and b; a later task on "x" waits only for c. A task shared by several keys is added
        /// once.
        /// </summary>
        private Task ScheduleTask(Func<Task[], Task> dependencyTaskFactoryFunc, Func<Task> noDependencyTaskFactoryFunc, Task taskToContinue, object[] lockResources)
        {
            var depTasks = new List<Task>(lockResources.Length + 1);

            lock (resxLock)
            {
                Task lastTask;
                foreach (var resxLockItem in lockResources)
                {
                    // This is thrown before any key is rewritten, so the map stays unchanged.
                    if (resxLockItem == null)
                        throw new ArgumentNullException("lockResources");

                    if (resxLock.TryGetValue(resxLockItem, out lastTask) && !depTasks.Contains(lastTask))
                        depTasks.Add(lastTask);
                }

                // ContinueWith passes a null no-dependency func; adding the antecedent keeps the
                // list non-empty, so that func is not called.
                if (taskToContinue != null)
                    depTasks.Add(taskToContinue);

                Task newTask;
                if (depTasks.Count == 0)
                    newTask = noDependencyTaskFactoryFunc();
                else
                    newTask = dependencyTaskFactoryFunc(depTasks.ToArray());

                foreach (var resxLockItem in lockResources)
                    resxLock[resxLockItem] = newTask;

                return newTask;
            }
        }
    }
}
