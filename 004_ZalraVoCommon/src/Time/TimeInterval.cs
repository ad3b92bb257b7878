namespace ZalraVo.Common.Time
{
    /// <summary>
    /// Interval between should be high enough to decrease memory usage
    /// </summary>
    public enum TimeInterval : byte
    {
        /// <summary>
        /// Zero means no interval, so a default value carries no period.
        /// </summary>
        None = 0,
        Second,
        Minute,
        Hour,
        Day,
        Week,
        Month,
        Year
    };
}
