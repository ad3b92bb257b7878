/*
 * Tracks the change state of a wrapped entity across the steps of a ModelTransaction. State holds
 * the current step, and EndStep folds it into the HasBeen flags, which accumulate until the
 * transaction commits or rolls back. State changes enlist the entity through
 * ModelTransaction.EnsureTransaction. The transaction then drives ApplyCommit or ApplyRollback,
 * which call the virtual hooks and raise RemovedFromModel so owning ModelCollections drop removed
 * or rolled-back additions.
 */
namespace ZalraVo.Common.ModelLayer
{
    using System;

    public class ModelPart
    {
        internal event Action<ModelPart> RemovedFromModel;

        protected virtual void OnRemovedFromModel()
        {
            if (RemovedFromModel != null)
                RemovedFromModel(this);
        }

        internal virtual void OnAddToModel()
        {
            
        }
    }

    public abstract class ModelEntity<E> : ModelPart, ITransactionResource
    {
        private ModelTransaction transaction;

        public ModelEntity(E entity) { Entity = entity; }
        public ModelEntity(E entity, bool isNew) { Entity = entity; if (isNew) SetNew(); }
        public ModelEntity(E entity, bool isNew, ModelTransaction transaction) { Entity = entity; transaction.EnlistResource(this); if (isNew) SetNew(); }

        protected virtual ModelTransactionEnlistModes EnlistMode { get { return ModelTransactionEnlistModes.EnlistOnCreation; } }

        public bool IsRemoved { get { return State == ModelStates.Removed; } }
        public bool IsNew { get { return State == ModelStates.Added; } }
        /// <summary>
        /// After a postponed commit, State is back to Unchanged, so IsDirty is false even though
        /// the HasBeen flags still hold earlier steps.
        /// </summary>
        public bool IsDirty { get { return State != ModelStates.Unchanged; } }

        protected ModelStates State { get; private set; }
        protected bool HasBeenModified { get; private set; }
        protected bool HasBeenRemoved { get; private set; }
        protected bool HasBeenAdded { get; private set; }
        protected E Entity { get; private set; }

        protected virtual void OnEnroll() { }
        protected virtual void OnDirty() { }
        protected virtual void OnApply(ModelStates commitState) { }
        protected virtual void OnApplyStep() { }
        protected virtual void OnRollbackPreviousSteps(ModelStates rollbackState) { }
        protected virtual void OnRollback(ModelStates finalState) { }

        /// <summary>
        /// An entity already Added or Removed in this step stays so, and only Unchanged moves to
        /// Modified. Throws once the entity was removed in an earlier step.
        /// </summary>
        protected void SetDirty()
        {
            if (HasBeenRemoved)
                throw new InvalidOperationException("This entity has been removed and cannot be changed.");

            if (State == ModelStates.Unchanged)
                ChangeState(ModelStates.Modified);
        }

        /// <summary>
        /// Allowed from Unchanged, and from Removed in the current step, which turns back into
        /// Added.
        /// </summary>
        protected void SetNew()
        {
            if (State == ModelStates.Modified || HasBeenRemoved)
                throw new InvalidOperationException("Cannot set New state for Modified or Removed model.");

            ChangeState(ModelStates.Added);
        }

        /// <summary>
        /// Throws for an entity added in the current step. One added in an earlier step can be
        /// removed, and GetFinalState then nets it to Unchanged.
        /// </summary>
        protected void SetRemoved()
        {
            if (State == ModelStates.Added)
                throw new InvalidOperationException("Cannot set Removed state for New model.");

            ChangeState(ModelStates.Removed);
        }

        private void ChangeState(ModelStates newState)
        {
            if (newState == State)
                return;

            // Under EnlistOnAddition a move to Added does not enlist; OnAddToModel enlists the
            // entity once it is added to a collection.
            if (EnlistMode == ModelTransactionEnlistModes.EnlistOnCreation || newState != ModelStates.Added)
                ModelTransaction.EnsureTransaction(this);

            // OnDirty fires only when leaving Unchanged, so once per step.
            if (State == ModelStates.Unchanged)
                OnDirty();

            State = newState;
        }

        private void EndStep()
        {
            if (State == ModelStates.Added)
                HasBeenAdded = true;
            else if (State == ModelStates.Removed)
                HasBeenRemoved = true;
            else if (State == ModelStates.Modified)
                HasBeenModified = true;

            ChangeState(ModelStates.Unchanged);
        }

        private void EndTransaction()
        {
            HasBeenAdded = false;
            HasBeenModified = false;
            HasBeenRemoved = false;
        }

        /// <summary>
        /// Net effect of all steps. Example: added in an earlier step and now Modified gives Added;
        /// added earlier and now Removed gives Unchanged; modified then removed gives Removed.
        /// </summary>
        private ModelStates GetFinalState()
        {
            ModelStates commitState = ModelStates.Unchanged;

            if (State == ModelStates.Added || HasBeenAdded && !HasBeenRemoved && State != ModelStates.Removed)
                commitState = ModelStates.Added;

            if (State == ModelStates.Modified || HasBeenModified)
                if (!HasBeenAdded && !HasBeenRemoved)
                    commitState = ModelStates.Modified;

            if (State == ModelStates.Removed || HasBeenRemoved)
                if (!HasBeenAdded)
                    commitState = ModelStates.Removed;

            return commitState;
        }

        /// <summary>
        /// Inverse of the earlier, already stepped changes, passed to OnRollbackPreviousSteps. An
        /// earlier add gives Removed, an earlier removal gives Added, and an earlier modification
        /// alone gives Modified. An add plus a removal gives Unchanged.
        /// </summary>
        private ModelStates GetRollbackState()
        {
            ModelStates commitState = ModelStates.Unchanged;

            if (HasBeenAdded && !HasBeenRemoved)
                commitState = ModelStates.Removed;

            if (HasBeenRemoved && !HasBeenAdded)
                commitState = ModelStates.Added;

            if (HasBeenModified && !HasBeenAdded && !HasBeenRemoved)
                commitState = ModelStates.Modified;

            return commitState;
        }

        /// <summary>
        /// Called by ModelCollection when the entity is stored; new entities are enlisted here
        /// under EnlistOnAddition.
        /// </summary>
        internal override void OnAddToModel()
        {
            if (EnlistMode == ModelTransactionEnlistModes.EnlistOnAddition && IsNew)
                ModelTransaction.EnsureTransaction(this);
        }

        #region ITransactionResource

        ModelTransaction ITransactionResource.Transaction { get { return this.transaction; } set { this.transaction = value; } }

        /// <summary>
        /// postponed closes only a step and keeps the flags. The final commit state is taken before
        /// EndStep resets State. An exception from OnApplyStep is swallowed so the step still
        /// closes; one from OnApply leaves the state and flags as they are and fails the commit.
        /// </summary>
        void ITransactionResource.ApplyCommit(bool postponed)
        {
            var commitState = GetFinalState();

            try
            {
                OnApplyStep();
            }
            catch { }
            if (!postponed)
            {
                OnApply(commitState);
                // A removal, also of an entity added in this transaction, is raised to the owning
                // collections, which drop the entity.
                if (IsRemoved || HasBeenRemoved)
                    OnRemovedFromModel();
            }

            EndStep();

            if (!postponed)
                EndTransaction();
        }

        /// <summary>
        /// Hook exceptions are swallowed so the rollback still ends with State Unchanged and all
        /// flags cleared. An entity added in this transaction leaves its collections through
        /// RemovedFromModel.
        /// </summary>
        void ITransactionResource.ApplyRollback()
        {
            try
            {
                OnRollbackPreviousSteps(GetRollbackState());
            }
            catch { }
            try
            {
                OnRollback(GetFinalState());
            }
            catch { }
            if (HasBeenAdded || State == ModelStates.Added)
                OnRemovedFromModel();

            EndStep();
            EndTransaction();
        }

        void ITransactionResource.OnEnroll()
        {
            OnEnroll();
        }

        #endregion
    }
}
