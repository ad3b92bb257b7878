namespace ZalraVo.Common.ModelLayer {
    /// <summary>
    /// Controls when a transaction becomes active for models; zero, the default, enlists at
    /// creation.
    /// </summary>
    public enum ModelTransactionEnlistModes : int {

        /// <summary>
        /// New instance of <see cref="ModelTransaction"/> will be enlisted automatically when created.
        /// </summary>
        EnlistOnCreation = 0,

        /// <summary>
        /// New instance of <see cref="ModelTransaction"/> will be enlisted when any model is passed.
        /// </summary>
        EnlistOnAddition = 1,
    }
}
