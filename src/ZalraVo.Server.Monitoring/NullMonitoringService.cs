/*
 * Provides a do-nothing monitoring service. Every logger, component state and performance counter
 * it hands out is a new object that accepts all calls and changes nothing, so code can depend on
 * IMonitoringService without a real monitoring backend. The nested classes are public, and
 * Log4NetMonitoringService also returns them for states and counters. The loggers never call the
 * subject or text lambdas passed to them, so any side effects inside those lambdas do not happen.
 * The items report fixed values: Normal state, Info severity, empty or default readings, null
 * Parent and Children, and the current UTC time as Timestamp.
 */
using System;
using System.Collections.Generic;

namespace ZalraVo.Server.Monitoring
{
    /// <summary>
    /// Has no fields; every method either returns a new null object or does nothing.
    /// </summary>
    public class NullMonitoringService : IMonitoringService
    {
        public string MachineName
        {
            get { return "localhost"; }
        }

        public string ModuleName
        {
            // Fixed module name reported by the service; the nested items report "Module" instead.
            get { return "UnitTests.QuoteHistory"; }
        }

         #region ILogger methods

        /// <summary>
        /// Returns a new NullLogger on every call, so no two loggers from this service are the same
        /// object.
        /// </summary>
        public ILogger GetLogger<T>()
        {
            return new NullLogger();
        }

        public ILogger GetLogger(string className)
        {
            return new NullLogger();
        }

        public ILogger GetLogger<T>(string componentName)
        {
            return new NullLogger();
        }

        public ILogger GetLogger(string componentName, string className)
        {
            return new NullLogger();
        }

        #endregion

        #region IComponentState methods

        /// <summary>
        /// Each overload returns a new NullComponentState; repeatDelay and timeout have no effect
        /// because the returned state never changes or times out.
        /// </summary>
        public IComponentState RegisterMonitoringState(IMonitoringItem parent, string componentName)
        {
            return new NullComponentState();
        }

        public IComponentState RegisterMonitoringState(IMonitoringItem parent, string componentName, TimeSpan timeout)
        {
            return new NullComponentState();
        }

        public IComponentState RegisterMonitoringState(IMonitoringItem parent, string componentName, int repeatDelay)
        {
            return new NullComponentState();
        }

        public IComponentState RegisterMonitoringState(IMonitoringItem parent, string componentName, int repeatDelay, TimeSpan timeout)
        {
            return new NullComponentState();
        }

        /// <summary>
        /// Does nothing, since the service holds no states; any argument, including null, is
        /// accepted without being dereferenced.
        /// </summary>
        public void UnregisterMonitoringState(IComponentState state)
        {
        }

        #endregion

        #region IPerformanceCounter methods

        /// <summary>
        /// The returned counter never calls function, so a sampling lambda with side effects is
        /// never run, and bounds and severity never raise its flags.
        /// </summary>
        public IPerformanceCounter<T> RegisterPerformanceCounter<T>(IMonitoringItem parent, string counterName, Func<T> function) where T : struct, IComparable
        {
            return new NullPerformanceCounter<T>();
        }

        public IPerformanceCounter<T> RegisterPerformanceCounter<T>(IMonitoringItem parent, string counterName, Func<T> function, T? minValue, T? maxValue, SeverityCodes severity) where T : struct, IComparable
        {
            return new NullPerformanceCounter<T>();
        }

        public IPerformanceCounter<T> RegisterPerformanceCounter<T>(IMonitoringItem parent, string counterName, Func<T> function, Tuple<T, T> minValue, Tuple<T, T> maxValue, SeverityCodes severity) where T : struct, IComparable
        {
            return new NullPerformanceCounter<T>();
        }

        public IPerformanceCounterString RegisterPerformanceCounter(IMonitoringItem parent, string counterName, Func<string> function)
        {
            return new NullPerformanceCounterString();
        }

        /// <summary>
        /// Accepts any counter, including null, and does nothing.
        /// </summary>
        public void UnregisterPerformanceCounter(IPerformanceCounter counter)
        {
        }

        #endregion

        #region null types classes

        #region Null Logger

        /// <summary>
        /// Discards every message. Because textFunc and subjFunc are never invoked, no message text
        /// is ever built.
        /// </summary>
        public class NullLogger : ILogger
        {
            #region public properties

            /// <summary>
            /// Identity values are constants and do not reflect the names passed to GetLogger.
            /// </summary>
            public string MachineName
            {
                get { return "localhost"; }
            }

            public string ModuleName
            {
                get { return "Module"; }
            }

            public string ComponentName
            {
                get { return "NullLogger"; }
            }

            #endregion

            #region Write business log methods

            /// <summary>
            /// The Event and Monitor overloads drop severity, subject, text, exception and timespan
            /// alike.
            /// </summary>
            public void Event(SeverityCodes severityCode, Func<string> subjFunc, Func<string> textFunc)
            {
            }

            public void Event(SeverityCodes severityCode, Func<string> subjFunc, Func<string> textFunc, Exception exception)
            {
            }

            public void Event(SeverityCodes severityCode, Func<string> subjFunc, Func<string> textFunc, TimeSpan timespan)
            {
            }

            public void Event(SeverityCodes severityCode, Func<string> subjFunc, Func<string> textFunc, Exception exception, TimeSpan timespan)
            {
            }

            #endregion

            #region Write monitoring log methods

            public void Monitor(SeverityCodes severityCode, Func<string> subjFunc, Func<string> textFunc)
            {
            }

            public void Monitor(SeverityCodes severityCode, Func<string> subjFunc, Func<string> textFunc, Exception exception)
            {
            }

            public void Monitor(SeverityCodes severityCode, Func<string> subjFunc, Func<string> textFunc, TimeSpan timespan)
            {
            }

            public void Monitor(SeverityCodes severityCode, Func<string> subjFunc, Func<string> textFunc, Exception exception, TimeSpan timespan)
            {
            }

            #endregion

            #region Write debug log methods

            /// <summary>
            /// The level methods are empty as well, so an exception passed for logging is dropped
            /// without being rendered.
            /// </summary>
            public void Debug(Func<string> textFunc)
            {
            }

            public void Debug(Func<string> textFunc, Exception exception)
            {
            }

            public void Info(Func<string> textFunc)
            {
            }

            public void Info(Func<string> textFunc, Exception exception)
            {
            }

            public void Warn(Func<string> textFunc)
            {
            }

            public void Warn(Func<string> textFunc, Exception exception)
            {
            }

            public void Warn(Func<string> textFunc, TimeSpan timespan)
            {
            }

            public void Warn(Func<string> textFunc, Exception exception, TimeSpan timespan)
            {
            }

            public void Error(Func<string> textFunc)
            {
            }

            public void Error(Func<string> textFunc, Exception exception)
            {
            }

            public void Error(Func<string> textFunc, TimeSpan timespan)
            {
            }

            public void Error(Func<string> textFunc, Exception exception, TimeSpan timespan)
            {
            }

            public void Fatal(Func<string> textFunc)
            {
            }

            public void Fatal(Func<string> textFunc, Exception exception)
            {
            }

            public void Fatal(Func<string> textFunc, TimeSpan timespan)
            {
            }

            public void Fatal(Func<string> textFunc, Exception exception, TimeSpan timespan)
            {
            }

            #endregion
        }

        #endregion

        #region Null IComponentState

        /// <summary>
        /// Reports a permanently healthy component: State is Normal, Severity is Info, Duration is
        /// zero and Timeout is false, whatever ChangeState is called with.
        /// </summary>
        public class NullComponentState : IComponentState
        {
            #region public properties

            public string MachineName
            {
                get { return "localhost"; }
            }

            public string ModuleName
            {
                get { return "Module"; }
            }

            public string ComponentName
            {
                get { return "NullComponentState"; }
            }

            /// <summary>
            /// Computed on each read, so two reads return different times rather than a fixed
            /// registration time.
            /// </summary>
            public DateTime Timestamp
            {
                get { return DateTime.UtcNow; }
            }

            /// <summary>
            /// Returns null rather than an empty list, so code that walks Parent or iterates
            /// Children has to check for null first.
            /// </summary>
            public IMonitoringItem Parent
            {
                get { return null; }
            }

            public List<IMonitoringItem> Children
            {
                get { return null; }
            }

            public StateCodes State
            {
                get { return StateCodes.Normal; }
            }

            public SeverityCodes Severity
            {
                get { return SeverityCodes.Info; }
            }

            public string Description
            {
                get { return "NullComponentState"; }
            }

            public TimeSpan Duration
            {
                // new TimeSpan() has zero length.
                get { return new TimeSpan(); }
            }

            public bool Timeout
            {
                get { return false; }
            }

            #endregion

            #region public methods

            /// <summary>
            /// The lock methods do nothing, so unbalanced Lock and Unlock calls cannot block or
            /// throw here.
            /// </summary>
            public void CheckReadLock()
            {
            }

            public void CheckWriteLock()
            {
            }

            public void LockRead()
            {
            }

            public void LockWrite()
            {
            }

            public void UnlockRead()
            {
            }

            public void UnlockWrite()
            {
            }

            public void Update(DateTime now)
            {
            }

            /// <summary>
            /// Ignores its arguments, so State, Severity and Description keep their fixed values
            /// afterwards.
            /// </summary>
            public void ChangeState(StateCodes state, SeverityCodes severity, string description)
            {
            }

            #endregion
        }

        #endregion

        #region Null IPerformanceCounter

        /// <summary>
        /// A typed counter with no reading. LastValue is default(T), for example 0 for int, and
        /// MinValue and MaxValue are null. WarningFlag and ErrorFlag stay false because no value is
        /// ever compared with bounds.
        /// </summary>
        public class NullPerformanceCounter<T> : IPerformanceCounter<T>
            where T : struct, IComparable
        {
            #region public properties

            public string MachineName
            {
                get { return "localhost"; }
            }

            public string ModuleName
            {
                get { return "Module"; }
            }

            public string ComponentName
            {
                get { return "NullPerformanceCounter"; }
            }

            /// <summary>
            /// Read fresh from the clock on every access.
            /// </summary>
            public DateTime Timestamp
            {
                get { return DateTime.UtcNow; }
            }

            public IMonitoringItem Parent
            {
                get { return null; }
            }

            public List<IMonitoringItem> Children
            {
                get { return null; }
            }

            /// <summary>
            /// Returns empty strings rather than null, so callers can format or concatenate them
            /// without a null check.
            /// </summary>
            public string LastValueString
            {
                get { return ""; }
            }

            public string MinValueString
            {
                get { return ""; }
            }

            public string MaxValueString
            {
                get { return ""; }
            }

            public SeverityCodes Severity
            {
                get { return SeverityCodes.Info; }
            }

            public bool WarningFlag
            {
                get { return false; }
            }

            public bool ErrorFlag
            {
                get { return false; }
            }

            /// <summary>
            /// Each read returns a new lambda that yields LastValue, which is default(T); it is not
            /// the function passed at registration.
            /// </summary>
            public Func<T> Function
            {
                get { return () => LastValue; }
            }

            public T LastValue
            {
                get { return default(T); }
            }

            /// <summary>
            /// default(T?) is null, so no bound is held.
            /// </summary>
            public T? MinValue
            {
                get { return default(T?); }
            }

            public T? MaxValue
            {
                get { return default(T?); }
            }

            #endregion

            #region public methods

            public void CheckReadLock()
            {
            }

            public void CheckWriteLock()
            {
            }

            public void LockRead()
            {
            }

            public void LockWrite()
            {
            }

            public void UnlockRead()
            {
            }

            public void UnlockWrite()
            {
            }

            /// <summary>
            /// Does nothing, so LastValue never changes however often it is called.
            /// </summary>
            public void Update(DateTime now)
            {
            }

            #endregion
        }

        #endregion

        #region Null IPerformanceCounterString

        /// <summary>
        /// The string counterpart of NullPerformanceCounter&lt;T&gt;: LastValue and the string
        /// readings are empty, the flags are false, and Parent and Children are null.
        /// </summary>
        public class NullPerformanceCounterString : IPerformanceCounterString
        {
            #region public properties

            public string MachineName
            {
                get { return "localhost"; }
            }

            public string ModuleName
            {
                get { return "Module"; }
            }

            public string ComponentName
            {
                get { return "NullPerformanceCounterString"; }
            }

            /// <summary>
            /// Current UTC time on each read, like the other null items.
            /// </summary>
            public DateTime Timestamp
            {
                get { return DateTime.UtcNow; }
            }

            public IMonitoringItem Parent
            {
                get { return null; }
            }

            public List<IMonitoringItem> Children
            {
                get { return null; }
            }

            public string LastValueString
            {
                get { return ""; }
            }

            public string MinValueString
            {
                get { return ""; }
            }

            public string MaxValueString
            {
                get { return ""; }
            }

            public SeverityCodes Severity
            {
                get { return SeverityCodes.Info; }
            }

            public bool WarningFlag
            {
                get { return false; }
            }

            public bool ErrorFlag
            {
                get { return false; }
            }

            /// <summary>
            /// Yields the empty LastValue; a new delegate is created on every read of the property.
            /// </summary>
            public Func<string> Function
            {
                get { return () => LastValue; }
            }

            public string LastValue
            {
                get { return ""; }
            }

            #endregion

            #region public methods

            public void CheckReadLock()
            {
            }

            public void CheckWriteLock()
            {
            }

            public void LockRead()
            {
            }

            public void LockWrite()
            {
            }

            public void UnlockRead()
            {
            }

            public void UnlockWrite()
            {
            }

            /// <summary>
            /// No sampling takes place, so LastValue stays empty.
            /// </summary>
            public void Update(DateTime now)
            {
            }
            #endregion
        }

        #endregion

        #endregion
    }
}
