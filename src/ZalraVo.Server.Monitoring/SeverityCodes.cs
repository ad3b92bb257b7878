namespace ZalraVo.Server.Monitoring
{
    /// <summary>
    /// Part of monitoring interface
    /// This enum defines codes for different severities
    /// </summary>
    public enum SeverityCodes : int
    {
        /// <summary>
        /// The gaps between values matter, because Log4NetLogger maps severities to log levels by
        /// numeric range. New codes land in whichever band their value falls into.
        /// </summary>
        Debug = 10,
        Info = 30,
        Warning = 50,
        Error = 70,
        ErrorWithEmail = 75,
        ErrorWithSMS = 80,
        Fatal = 90,
        /// <summary>
        /// Codes of 1000 and above log at Info level, not Fatal.
        /// </summary>
        Notify = 1000,
        NotifyWithEmail = 1001,
        NotifyWithSMS = 1002,
    }
}
