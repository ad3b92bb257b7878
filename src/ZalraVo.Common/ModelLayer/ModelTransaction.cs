namespace ZalraVo.Common.ModelLayer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Collects the resources changed while it is the ambient transaction of its thread, and
    /// commits or rolls them back together. A transaction created while another is ambient is
    /// nested: its Commit closes only a step (ApplyCommit(true)), hands its resources to the outer
    /// one and leaves it Postponed; the outer Commit or Rollback then finishes them. Disposing a
    /// transaction that is still Active rolls it back.
    /// </summary>
    public class ModelTransaction : IDisposable
    {
        [ThreadStatic]
        private static ModelTransaction current;

        private readonly ModelTransaction outer;
        private readonly List<ITransactionResource> resources = new List<ITransactionResource>();

        public ModelTransaction()
        {
            outer = current;
            current = this;
        }

        public ModelTransactionStates State { get; private set; }

        /// <summary>
        /// Enlists the resource in the ambient transaction unless it already takes part in an
        /// active one. Throws when the thread has no transaction.
        /// </summary>
        public static void EnsureTransaction(ITransactionResource resource)
        {
            var transaction = resource.Transaction;
            if (transaction != null && transaction.State == ModelTransactionStates.Active)
                return;

            if (current == null)
                throw new InvalidOperationException("No model transaction is active.");

            current.EnlistResource(resource);
        }

        /// <summary>
        /// OnEnroll runs once, when the resource joins this transaction.
        /// </summary>
        public void EnlistResource(ITransactionResource resource)
        {
            CheckActive();

            if (resource.Transaction == this)
                return;

            resource.Transaction = this;
            resources.Add(resource);
            resource.OnEnroll();
        }

        public void Commit()
        {
            CheckActive();

            var postponed = outer != null && outer.State == ModelTransactionStates.Active;
            foreach (var resource in resources.ToArray())
                resource.ApplyCommit(postponed);

            if (postponed)
            {
                foreach (var resource in resources)
                {
                    resource.Transaction = outer;
                    if (!outer.resources.Contains(resource))
                        outer.resources.Add(resource);
                }
                State = ModelTransactionStates.Postponed;
            }
            else
                State = ModelTransactionStates.Committed;

            resources.Clear();
        }

        public void Rollback()
        {
            CheckActive();

            foreach (var resource in resources.ToArray())
            {
                resource.ApplyRollback();
                resource.Transaction = null;
            }

            resources.Clear();
            State = ModelTransactionStates.RolledBack;
        }

        public void Dispose()
        {
            if (State == ModelTransactionStates.Active)
                Rollback();

            if (current == this)
                current = outer;
        }

        private void CheckActive()
        {
            if (State != ModelTransactionStates.Active)
                throw new InvalidOperationException("The model transaction is " + State + ".");
        }
    }
}
