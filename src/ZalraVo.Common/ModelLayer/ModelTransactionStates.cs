namespace ZalraVo.Common.ModelLayer {
    /// <summary>
    /// Postponed is set when a commit waits for disposal, so a transaction may stay unfinished
    /// after Commit returns.
    /// </summary>
    public enum ModelTransactionStates : int {

        /// <summary>
        /// <see cref="ModelTransaction"/> is active.
        /// </summary>
        Active = 0,

        /// <summary>
        /// <see cref="ModelTransaction"/> is committed.
        /// </summary>
        Committed = 1,

        /// <summary>
        /// <see cref="ModelTransaction"/> is rolled back.
        /// </summary>
        RolledBack = 2,

        /// <summary>
        /// Commit execution is postponed until the <see cref="ModelTransaction"/> is disposed.
        /// </summary>
        Postponed = 3,
    }
}
