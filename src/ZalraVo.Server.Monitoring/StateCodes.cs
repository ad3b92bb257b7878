namespace ZalraVo.Server.Monitoring
{
    /// <summary>
    /// Part of monitoring interface
    /// This enum defines codes for different states
    /// </summary>
    public enum StateCodes : int
    {
        /// <summary>
        /// Related states share a decade: 1x are faults, 2x are initialization and 3x are
        /// connection.
        /// </summary>
        Normal = 0,
        Broken = 10,
        Overflow = 11,
        NotInitialized = 20,
        Initializing = 21,
        Deinitializing = 22,
        Deinitialized = 23,
        InitializationFailed = 24,
        DeinitializationFailed = 25,
        NotConnected = 30,
        Connecting = 31,
        Disconnecting = 32,
        Disconnected = 33,
        ConnectionFailed = 34,
        DisconnectionFailed = 35,
        LoginFailed = 36
    }
}
