/*
 * Adapts the monitoring service contract to log4net. Each GetLogger call wraps a log4net logger,
 * looked up by type or by name, in a new private Log4NetLogger. Every state and
 * performance-counter registration returns a fresh inert object from NullMonitoringService, so
 * only logging has an effect. Configure loads log4net's XML configuration from the application
 * config file and should run before logging is expected to reach an appender; Shutdown closes the
 * appenders at exit. The logger turns Event severities into log4net levels in LogEventInternal and
 * calls message lambdas only when the target level is enabled.
 */
using log4net;
using log4net.Config;
using System;

namespace ZalraVo.Server.Monitoring
{
    /// <summary>
    /// Has no instance fields, so instances are interchangeable; log4net's global teardown is done
    /// by the static Shutdown rather than by Dispose.
    /// </summary>
    public class Log4NetMonitoringService : IMonitoringService, IDisposable
    {
        public string MachineName
        {
            // Fixed value; the host name is not queried.
            get { return "localhost"; }
        }

        public string ModuleName
        {
            get { return "Monitoring"; }
        }

        #region constructor

        /// <summary>
        /// XmlConfigurator.Configure() with no arguments reads the log4net section of the
        /// application's configuration file; call it once at startup.
        /// </summary>
        public static void Configure()
        {
            XmlConfigurator.Configure();
        }

        /// <summary>
        /// LogManager.Shutdown closes the appenders of the log4net repositories, so call it once
        /// when the process is finishing.
        /// </summary>
        public static void Shutdown()
        {
            LogManager.Shutdown();
        }

        public void Dispose()
        {
        }

        #endregion

        #region ILogger methods

        /// <summary>
        /// LogManager.GetLogger(Type) keys the logger by the type's full name, which lets log4net
        /// configuration set levels per namespace.
        /// </summary>
        public ILogger GetLogger<T>()
        {
            return new Log4NetLogger(typeof(T));
        }

        /// <summary>
        /// log4net returns the same ILog for the same name, while the wrapper around it is a new
        /// object on every call.
        /// </summary>
        public ILogger GetLogger(string className)
        {
            return new Log4NetLogger(className);
        }

        public ILogger GetLogger<T>(string componentName)
        {
            return new Log4NetLogger(typeof(T));
        }

        public ILogger GetLogger(string componentName, string className)
        {
            return new Log4NetLogger(className);
        }

        #endregion

        #region IComponentState methods

        /// <summary>
        /// Component states are not tracked here: each overload returns a new NullComponentState
        /// that always reports Normal and ignores ChangeState.
        /// </summary>
        public IComponentState RegisterMonitoringState(IMonitoringItem parent, string componentName)
        {
            return new NullMonitoringService.NullComponentState();
        }

        public IComponentState RegisterMonitoringState(IMonitoringItem parent, string componentName, TimeSpan timeout)
        {
            return new NullMonitoringService.NullComponentState();
        }

        public IComponentState RegisterMonitoringState(IMonitoringItem parent, string componentName, int repeatDelay)
        {
            return new NullMonitoringService.NullComponentState();
        }

        public IComponentState RegisterMonitoringState(IMonitoringItem parent, string componentName, int repeatDelay, TimeSpan timeout)
        {
            return new NullMonitoringService.NullComponentState();
        }

        /// <summary>
        /// Nothing was registered, so there is nothing to remove.
        /// </summary>
        public void UnregisterMonitoringState(IComponentState state)
        {
        }

        #endregion

        #region IPerformanceCounter methods

        /// <summary>
        /// Counters are not sampled by this service: the returned object never calls function and
        /// always reports default(T) with null bounds.
        /// </summary>
        public IPerformanceCounter<T> RegisterPerformanceCounter<T>(IMonitoringItem parent, string counterName, Func<T> function) where T : struct, IComparable
        {
            return new NullMonitoringService.NullPerformanceCounter<T>();
        }

        public IPerformanceCounter<T> RegisterPerformanceCounter<T>(IMonitoringItem parent, string counterName, Func<T> function, T? minValue, T? maxValue, SeverityCodes severity) where T : struct, IComparable
        {
            return new NullMonitoringService.NullPerformanceCounter<T>();
        }

        public IPerformanceCounter<T> RegisterPerformanceCounter<T>(IMonitoringItem parent, string counterName, Func<T> function, Tuple<T, T> minValue, Tuple<T, T> maxValue, SeverityCodes severity) where T : struct, IComparable
        {
            return new NullMonitoringService.NullPerformanceCounter<T>();
        }

        public IPerformanceCounterString RegisterPerformanceCounter(IMonitoringItem parent, string counterName, Func<string> function)
        {
            return new NullMonitoringService.NullPerformanceCounterString();
        }

        public void UnregisterPerformanceCounter(IPerformanceCounter counter)
        {
        }

        #endregion

        #region Log4Net Logger

        /// <summary>
        /// Wraps one log4net ILog. Each level method checks the matching IsXxxEnabled flag before
        /// calling textFunc, so when a level is disabled the message string is never built and the
        /// call costs only the flag check.
        /// </summary>
        private class Log4NetLogger : ILogger
        {
            #region definition

            /// <summary>
            /// Assigned once in a constructor and never reassigned.
            /// </summary>
            private ILog _innerLogger;

            #endregion

            #region constructor

            public Log4NetLogger(string name)
            {
                this._innerLogger = LogManager.GetLogger(name);
            }

            public Log4NetLogger(Type type)
            {
                this._innerLogger = LogManager.GetLogger(type);
            }

            #endregion

            #region ILoggerProperties implementation

            /// <summary>
            /// Constant identity values that do not depend on the logger name given to the
            /// constructor.
            /// </summary>
            public string MachineName
            {
                get { return "localhost"; }
            }

            public string ModuleName
            {
                get { return "ManagerConsole"; }

            }

            public string ComponentName
            {
                get { return "Log4NetLogger"; }
            }

            #endregion

            #region Write business log methods

            /// <summary>
            /// All Event overloads funnel into LogEventInternal, which chooses the log4net level
            /// from severity.
            /// </summary>
            public void Event(SeverityCodes severity, Func<string> subjFunc, Func<string> textFunc)
            {
                LogEventInternal(severity, subjFunc, textFunc, null);
            }

            public void Event(SeverityCodes severity, Func<string> subjFunc, Func<string> textFunc, Exception exception)
            {
                LogEventInternal(severity, subjFunc, textFunc, exception);
            }

            public void Event(SeverityCodes severity, Func<string> subjFunc, Func<string> textFunc, TimeSpan timespan)
            {
                LogEventInternal(severity, subjFunc, textFunc, null);
            }

            public void Event(SeverityCodes severity, Func<string> subjFunc, Func<string> textFunc, Exception exception, TimeSpan timespan)
            {
                LogEventInternal(severity, subjFunc, textFunc, exception);
            }

            #endregion

            #region Write monitoring log methods

            public void Monitor(SeverityCodes severity, Func<string> subjFunc, Func<string> textFunc)
            {
            }

            public void Monitor(SeverityCodes severity, Func<string> subjFunc, Func<string> textFunc, Exception exception)
            {
            }

            public void Monitor(SeverityCodes severity, Func<string> subjFunc, Func<string> textFunc, TimeSpan timespan)
            {
            }

            public void Monitor(SeverityCodes severity, Func<string> subjFunc, Func<string> textFunc, Exception exception, TimeSpan timespan)
            {
            }

            #endregion

            #region Write debug log methods

            /// <summary>
            /// Debug through Fatal map one-to-one onto the log4net level of the same name.
            /// </summary>
            public void Debug(Func<string> textFunc)
            {
                if (this._innerLogger.IsDebugEnabled)
                    this._innerLogger.Debug(textFunc());
            }

            public void Debug(Func<string> textFunc, Exception exception)
            {
                if (this._innerLogger.IsDebugEnabled)
                    this._innerLogger.Debug(textFunc(), exception);
            }

            public void Info(Func<string> textFunc)
            {
                if (this._innerLogger.IsInfoEnabled)
                    this._innerLogger.Info(textFunc());
            }

            public void Info(Func<string> textFunc, Exception exception)
            {
                if (this._innerLogger.IsInfoEnabled)
                    this._innerLogger.Info(textFunc(), exception);
            }

            public void Warn (Func<string> textFunc)
            {
                if (this._innerLogger.IsWarnEnabled)
                    this._innerLogger.Warn(textFunc());
            }

            public void Warn(Func<string> textFunc, Exception exception)
            {
                if (this._innerLogger.IsWarnEnabled)
                    this._innerLogger.Warn(textFunc(), exception);
            }

            public void Warn(Func<string> textFunc, TimeSpan timespan)
            {
                if (this._innerLogger.IsWarnEnabled)
                    this._innerLogger.Warn(textFunc());
            }

            public void Warn(Func<string> textFunc, Exception exception, TimeSpan timespan)
            {
                if (this._innerLogger.IsWarnEnabled)
                    this._innerLogger.Warn(textFunc(), exception);
            }

            public void Error(Func<string> textFunc)
            {
                if (this._innerLogger.IsErrorEnabled)
                    this._innerLogger.Error(textFunc());
            }

            public void Error(Func<string> textFunc, Exception exception)
            {
                if (this._innerLogger.IsErrorEnabled)
                    this._innerLogger.Error(textFunc(), exception);
            }

            public void Error(Func<string> textFunc, TimeSpan timespan)
            {
                if (this._innerLogger.IsErrorEnabled)
                    this._innerLogger.Error(textFunc());
            }

            public void Error(Func<string> textFunc, Exception exception, TimeSpan timespan)
            {
                if (this._innerLogger.IsErrorEnabled)
                    this._innerLogger.Error(textFunc(), exception);
            }

            public void Fatal (Func<string> textFunc)
            {
                if (this._innerLogger.IsFatalEnabled)
                    this._innerLogger.Fatal(textFunc());
            }

            public void Fatal(Func<string> textFunc, Exception exception)
            {
                if (this._innerLogger.IsFatalEnabled)
                    this._innerLogger.Fatal(textFunc(), exception);
            }

            public void Fatal(Func<string> textFunc, TimeSpan timespan)
            {
                if (this._innerLogger.IsFatalEnabled)
                    this._innerLogger.Fatal(textFunc());
            }

            public void Fatal(Func<string> textFunc, Exception exception, TimeSpan timespan)
            {
                if (this._innerLogger.IsFatalEnabled)
                    this._innerLogger.Fatal(textFunc(), exception);
            }

            #endregion

            #region internal methods

            /// <summary>
            /// Maps severity to a log4net level by integer ranges of SeverityCodes. Values below
            /// Info (30) go to Debug. Values 30–49, and any value from Notify (1000) up, go to
            /// Info. Values 50–69 go to Warn, 70–89 to Error, and 90–999 to Fatal. For example,
            /// Warning (50) fails the first two tests and lands in Warn, ErrorWithSMS (80) lands in
            /// Error, and NotifyWithEmail (1001) is written at Info.
            /// </summary>
            private void LogEventInternal(SeverityCodes severity, Func<string> subjFunc, Func<string> textFunc, Exception exception)
            {
                // Comparing the underlying ints lets values without an enum name still fall into a
                // range.
                if ((int)severity < (int)SeverityCodes.Info)
                {
                    if (this._innerLogger.IsDebugEnabled)
                    {
                        // A null exception selects the log4net overload without one.
                        if (exception == null)
                            this._innerLogger.Debug(textFunc());
                        else
                            this._innerLogger.Debug(textFunc(), exception);
                    }
                }
                else if ((int)severity < (int)SeverityCodes.Warning || (int)severity >= (int)SeverityCodes.Notify)
                {
                    // This branch takes both 30–49 and every value of 1000 or more; it is tested
                    // before the Warn, Error and Fatal ranges so the Notify codes cannot fall into
                    // them.
                    if (this._innerLogger.IsInfoEnabled)
                    {
                        if (exception == null)
                            this._innerLogger.Info(textFunc());
                        else
                            this._innerLogger.Info(textFunc(), exception);
                    }
                }
                else if ((int)severity < (int)SeverityCodes.Error)
                {
                    // Covers Warning (50) up to, but not including, Error (70).
                    if (this._innerLogger.IsWarnEnabled)
                    {
                        if (exception == null)
                            this._innerLogger.Warn(textFunc());
                        else
                            this._innerLogger.Warn(textFunc(), exception);
                    }
                }
                else if ((int)severity < (int)SeverityCodes.Fatal)
                {
                    // Covers Error, ErrorWithEmail (75) and ErrorWithSMS (80), which are all
                    // written as log4net errors.
                    if (this._innerLogger.IsErrorEnabled)
                    {
                        if (exception == null)
                            this._innerLogger.Error(textFunc());
                        else
                            this._innerLogger.Error(textFunc(), exception);
                    }
                }
                else if ((int)severity < (int)SeverityCodes.Notify)
                {
                    // Only 90–999 reach this point, because values at or above Notify were already
                    // taken by the Info branch.
                    if (this._innerLogger.IsFatalEnabled)
                    {
                        if (exception == null)
                            this._innerLogger.Fatal(textFunc());
                        else
                            this._innerLogger.Fatal(textFunc(), exception);
                    }
                }
            }

            #endregion
        }

        #endregion
    }
}
