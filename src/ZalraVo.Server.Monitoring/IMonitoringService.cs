/*
 * Defines the entry point that hands out loggers, component states and performance counters.
 * States and counters are registered under a parent IMonitoringItem, whose Parent and Children
 * members allow a tree of items. Registered states and counters are handed back through the
 * matching Unregister methods.
 */
using System;

namespace ZalraVo.Server.Monitoring
{
    /// <summary>
    /// Part of monitoring interface
    /// This class defines monitoring service
    /// </summary>
    public interface IMonitoringService
    {
        #region public properties

        string MachineName { get; }

        string ModuleName { get; }

        #endregion

        #region ILogger methods

        /// <summary>
        /// Loggers are named either by a type argument or by an explicit class name.
        /// </summary>
        ILogger GetLogger<T>();

        ILogger GetLogger(string className);

        ILogger GetLogger<T>(string componentName);

        ILogger GetLogger(string componentName, string className);

        #endregion

        #region IComponentState methods

        /// <summary>
        /// The overloads differ only in the optional repeatDelay and timeout settings passed along
        /// with the state.
        /// </summary>
        IComponentState RegisterMonitoringState(IMonitoringItem parent, string componentName);

        IComponentState RegisterMonitoringState(IMonitoringItem parent, string componentName, int repeatDelay);

        IComponentState RegisterMonitoringState(IMonitoringItem parent, string componentName, TimeSpan timeout);

        IComponentState RegisterMonitoringState(IMonitoringItem parent, string componentName, int repeatDelay, TimeSpan timeout);

        void UnregisterMonitoringState(IComponentState state);

        #endregion

        #region IPerformanceCounter methods
        
        /// <summary>
        /// T must be a struct implementing IComparable; the overloads take no bounds, single
        /// nullable bounds, or pairs of bounds plus a severity.
        /// </summary>
        IPerformanceCounter<T> RegisterPerformanceCounter<T>(IMonitoringItem parent, string counterName, Func<T> function) where T : struct, IComparable;

        IPerformanceCounter<T> RegisterPerformanceCounter<T>(IMonitoringItem parent, string counterName, Func<T> function, T? minValue, T? maxValue, SeverityCodes severity) where T : struct, IComparable;

        IPerformanceCounter<T> RegisterPerformanceCounter<T>(IMonitoringItem parent, string counterName, Func<T> function, Tuple<T, T> minValue, Tuple<T, T> maxValue, SeverityCodes severity) where T : struct, IComparable;

        IPerformanceCounterString RegisterPerformanceCounter(IMonitoringItem parent, string counterName, Func<string> function);

        void UnregisterPerformanceCounter(IPerformanceCounter counter);

        #endregion
    }
}
