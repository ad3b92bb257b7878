namespace ZalraVo.Common.ModelLayer {
    /// <summary>
    /// Numbered in the order a model normally moves through, from unchanged after a load to
    /// removed.
    /// </summary>
    public enum ModelStates : int {

        /// <summary>
        /// The model has not been changed since it was last loaded.
        /// </summary>
        Unchanged = 0,

        /// <summary>
        /// The model has been added since it was last loaded.
        /// </summary>
        Added = 1,

        /// <summary>
        /// The model has been modified since it was last loaded.
        /// </summary>
        Modified = 2,

        /// <summary>
        /// The model has been removed since it was last loaded.
        /// </summary>
        Removed = 3,
    }
}
