/*
 * Defines the logging contract used across monitoring. Message text and subjects are passed as
 * Func<string>, so an implementation can skip building them when nothing will be written. Event
 * and Monitor take a SeverityCodes value and a separate subject. Debug through Fatal carry their
 * level in the method name. Overloads add an optional Exception and a TimeSpan.
 */
using System;

namespace ZalraVo.Server.Monitoring
{
    /// <summary>
    /// Part of monitoring interface
    /// This class defines monitoring logger
    /// </summary>
    public interface ILogger
    {
        #region public properties
        /// <summary>
        /// Identity values that an implementation reports for itself.
        /// </summary>
        string MachineName { get; }

        string ModuleName { get; }

        string ComponentName { get; }
        #endregion


        #region write log methods

        /// <summary>
        /// Here severity decides how the entry is treated; Log4NetLogger maps it onto a log4net
        /// level by numeric range.
        /// </summary>
        void Event(SeverityCodes severity, Func<string> subjFunc, Func<string> textFunc);
        void Event(SeverityCodes severity, Func<string> subjFunc, Func<string> textFunc, Exception exception);
        void Event(SeverityCodes severity, Func<string> subjFunc, Func<string> textFunc, TimeSpan timespan);
        void Event(SeverityCodes severity, Func<string> subjFunc, Func<string> textFunc, Exception exception, TimeSpan timespan);

        void Monitor(SeverityCodes severity, Func<string> subjFunc, Func<string> textFunc);
        void Monitor(SeverityCodes severity, Func<string> subjFunc, Func<string> textFunc, Exception exception);
        void Monitor(SeverityCodes severity, Func<string> subjFunc, Func<string> textFunc, TimeSpan timespan);
        void Monitor(SeverityCodes severity, Func<string> subjFunc, Func<string> textFunc, Exception exception, TimeSpan timespan);

        /// <summary>
        /// An implementation may never call textFunc, so the lambda should not carry side effects
        /// the caller relies on.
        /// </summary>
        void Debug(Func<string> textFunc);
        void Debug(Func<string> textFunc, Exception exception);
        void Info(Func<string> textFunc);
        void Info(Func<string> textFunc, Exception exception);
        void Warn(Func<string> textFunc);
        void Warn(Func<string> textFunc, Exception exception);
        void Warn(Func<string> textFunc, TimeSpan timespan);
        void Warn(Func<string> textFunc, Exception exception, TimeSpan timespan);
        void Error(Func<string> textFunc);
        void Error(Func<string> textFunc, Exception exception);
        void Error(Func<string> textFunc, TimeSpan timespan);
        void Error(Func<string> textFunc, Exception exception, TimeSpan timespan);
        void Fatal(Func<string> textFunc);
        void Fatal(Func<string> textFunc, Exception exception);
        void Fatal(Func<string> textFunc, TimeSpan timespan);
        void Fatal(Func<string> textFunc, Exception exception, TimeSpan timespan);

        #endregion
    }
}
