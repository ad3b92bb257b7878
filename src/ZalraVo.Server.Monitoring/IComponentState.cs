using System;

namespace ZalraVo.Server.Monitoring
{
    /// <summary>
    /// Part of monitoring interface
    /// This class defines monitoring state
    /// </summary>
    public interface IComponentState : IMonitoringItem
    {
        /// <summary>
        /// The state and severity are set together through ChangeState.
        /// </summary>
        StateCodes State { get; }

        SeverityCodes Severity { get; }

        string Description { get; }

        TimeSpan Duration { get; }

        bool Timeout { get; }

        #region public methods

        /// <summary>
        /// Sets the state, severity and description together in one call.
        /// </summary>
        void ChangeState(StateCodes state, SeverityCodes severity, string description);

        #endregion
    }
}
