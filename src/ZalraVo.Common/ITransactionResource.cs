/*
 * Contract for an object enlisted in a ModelTransaction, notified on enroll, commit and rollback.
 */
using System;namespace ZalraVo.Common.ModelLayer
{
    public interface ITransactionResource
    {
        ModelTransaction Transaction { get; set; }

        void OnEnroll();
        void ApplyCommit(bool postponed);
        void ApplyRollback();
    }
}
