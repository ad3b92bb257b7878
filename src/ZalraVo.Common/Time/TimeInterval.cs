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
        Year,
        Minutes5, Minutes15, Minutes30, Hour4, Hours8, Months3, Months6, Infinite,
        // Other names of the values above: ticks have no interval.
        Tick = None,
        Seconds1 = Second, Sec1 = Second,
        Minutes1 = Minute, Min1 = Minute,
        Hours1 = Hour, Hour1 = Hour,
        Days1 = Day, Day1 = Day,
        Months1 = Month, Month1 = Month,
        Year1 = Year
    };
}
