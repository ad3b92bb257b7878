/*
 * Collects per-tick latency statistics for a stream of FeedTick objects. Once more than LogPeriod
 * minutes have passed since the window started, it writes a summary through a logger named
 * QuoteStatistic. Both public methods go through RegisterTicks, which measures, accumulates and
 * restamps the tick, and then check the window. RegisterDeltaTicks reports the delay since the
 * tick was last processed. RegisterTotalTicks reports the delay since the tick's own Time, with a
 * count of ticks over TotalTimeLimit. After each report, Reset clears the counters and the next
 * window starts at the current tick.
 */
using System;
using ZalraVo.Common.Business;

namespace ZalraVo.Server.Monitoring.Utility
{
    public class QuoteStatisticHelper
    {
        #region public properties

        public string Name { get; private set; }
        public DateTime? Timestamp { get; private set; }
        public ILogger Logger { get; private set; }

        #endregion

        #region public readonly fields

        /// <summary>
        /// Compared with TotalMinutes using &gt;, so a report needs strictly more than five
        /// minutes.
        /// </summary>
        public readonly int LogPeriod = 5; // minutes
        /// <summary>
        /// A tick whose full delay is above 40 ms counts as long.
        /// </summary>
        public readonly int TotalTimeLimit = 40; // ms

        #endregion

        #region private fields

        private int ticksCount;
        private int ticksLongCount;
        private double avgLastCount;
        private double avgLastDelay;
        private double maxLastDelay;
        private double avgFullCount;
        private double avgFullDelay;
        private double maxFullDelay;

        #endregion

        #region constructor

        /// <summary>
        /// Timestamp stays null until the first tick is registered, which opens the first window.
        /// </summary>
        public QuoteStatisticHelper(string name, IMonitoringService monitoringService)
        {
            Name = name;
            Logger = monitoringService.GetLogger("QuoteStatistic");
            Reset();
        }

        #endregion

        #region public methods

        public void RegisterDeltaTicks(FeedTick tick)
        {
            DateTime now = RegisterTicks(tick);
            if (Timestamp != null)
            {
                if ((now - Timestamp.Value).TotalMinutes > LogPeriod)
                {
                    // Mean of the delays in the window. The count is at least 1 because
                    // RegisterTicks has just counted this tick; for example, delays of 10, 20 and
                    // 30 ms give 20.00.
                    double avgLast = this.avgLastDelay/this.avgLastCount;

                    // The lambda reads maxLastDelay from the field, so it must be evaluated before
                    // Reset below zeroes it; Log4NetLogger evaluates it inside the call.
                    Logger.Info(() => (Name + " [avg = " + avgLast.ToString("F2") + "ms, max = " + maxLastDelay.ToString("F2") + "ms]"));

                    Reset();
                    // This tick was counted in the window just reported, so the next window starts
                    // empty at its time.
                    Timestamp = now;
                }
            }
        }

        public void RegisterTotalTicks(FeedTick tick)
        {
            DateTime now = RegisterTicks(tick);
            // Recomputed without the clamp to zero; a negative value can never exceed the limit,
            // so the long count is unaffected.
            double fullDelay = (now - tick.Time).TotalMilliseconds;

            if (fullDelay > TotalTimeLimit)
            {
                ticksLongCount++;
            }

            if (Timestamp != null)
            {
                if ((now - Timestamp.Value).TotalMinutes > LogPeriod)
                {
                    double avgFull = this.avgFullDelay/this.avgFullCount;

                    Logger.Info(() => (Name + " [long = " + ticksLongCount + ", total = " + ticksCount + ", avg = " + avgFull.ToString("F2") + "ms, max = " + maxFullDelay.ToString("F2") + "ms]"));
                    // A warning event is raised only when at least one tick in the window took
                    // longer than TotalTimeLimit; Log4NetLogger writes it at log4net Warn level.
                    if (this.ticksLongCount > 0)
                    {
                        Logger.Event(SeverityCodes.Warning, () => ("Quotes statistic"), () => ("Quotes handled too long [long = " + ticksLongCount + ", total = " + ticksCount + ", avg = " + avgFull.ToString("F2") + "ms, max = " + maxFullDelay.ToString("F2") + "ms]"));
                    }

                    Reset();
                    Timestamp = now;
                }
            }
        }

        #endregion

        #region private methods

        private DateTime RegisterTicks(FeedTick tick)
        {
            DateTime now = DateTime.UtcNow;
            // lastDelay is measured from the tick's previous processing stamp and fullDelay from
            // the tick's own time. A stamp later than now would make either one negative, so both
            // are clamped to 0.
            double lastDelay = (now - tick.LastProcessedTime).TotalMilliseconds;
            double fullDelay = (now - tick.Time).TotalMilliseconds;

            if (lastDelay < 0) lastDelay = 0;
            if (fullDelay < 0) fullDelay = 0;

            ticksCount++;

            maxLastDelay = maxLastDelay > lastDelay ? maxLastDelay : lastDelay;
            avgLastCount++;
            avgLastDelay += lastDelay;

            maxFullDelay = maxFullDelay > fullDelay ? maxFullDelay : fullDelay;
            avgFullCount ++;
            avgFullDelay += fullDelay;

            // Restamps the tick with a fresh clock read, slightly after now, so the next
            // registration of the same tick measures from this point.
            tick.LastProcessedTime = DateTime.UtcNow;

            // The first tick ever registered opens the first window.
            if (Timestamp == null)
            {
                Timestamp = now;
            }

            return now;
        }

        /// <summary>
        /// Leaves Timestamp as it is; callers set it to the current tick right after calling Reset.
        /// </summary>
        private void Reset()
        {
            ticksCount = 0;
            ticksLongCount = 0;
            
            avgLastCount = 0.0;
            avgLastDelay = 0.0;
            maxLastDelay = 0.0;

            avgFullCount = 0.0;
            avgFullDelay = 0.0;
            maxFullDelay = 0.0;
        }

        #endregion
    }
}
