/*
 * Defines performance counters as monitoring items. The base interface exposes readings and bounds
 * as strings, with a severity and warning and error flags, so counters of any value type can be
 * handled together. The two sub-interfaces add a typed Func and last value, and the generic one
 * adds nullable bounds.
 */
using System;

namespace ZalraVo.Server.Monitoring
{
    /// <summary>
    /// Part of monitoring interface
    /// This class defines monitoring performance counter
    /// </summary>
    public interface IPerformanceCounter : IMonitoringItem
    {
        #region public properties
        string LastValueString { get; }

        string MinValueString { get; }

        string MaxValueString { get; }

        SeverityCodes Severity { get; }

        bool WarningFlag { get; }

        bool ErrorFlag { get; }

        #endregion
    }

    public interface IPerformanceCounterString : IPerformanceCounter, IMonitoringItem
    {
        #region public properties

        Func<string> Function { get; }

        string LastValue { get; }

        #endregion
    }

    public interface IPerformanceCounter<T> : IPerformanceCounter, IMonitoringItem
        where T : struct, IComparable
    {
        #region public properties

        Func<T> Function { get; }

        T LastValue { get; }

        T? MinValue { get; }

        T? MaxValue { get; }

        #endregion
    }
}
