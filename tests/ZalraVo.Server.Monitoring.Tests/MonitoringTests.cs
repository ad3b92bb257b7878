/*
 * Tests a log4net-backed monitoring service and a null one. Log4net is configured once in the
 * static constructor, which keeps the single memory appender, and each test instance clears that
 * appender so a test sees only its own events. Text is passed as Func<string>, so a delegate that
 * throws proves the text is never built for a disabled level or by the null service. The quote
 * statistic tests close a period by moving the helper's start time back, then read the summary
 * logged by the next registration.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using log4net;
using log4net.Appender;
using log4net.Core;
using Xunit;
using ZalraVo.Common.Business;
using ZalraVo.Server.Monitoring.Utility;

namespace ZalraVo.Server.Monitoring.Tests
{
    // log4net reads App.config (shipped with this project): one memory appender at level INFO.
    // Tests of one class run one after another, so each starts with an empty appender.
    public class Log4NetMonitoringServiceTests
    {
        static readonly MemoryAppender Memory;

        static Log4NetMonitoringServiceTests()
        {
            Log4NetMonitoringService.Configure();
            // Single throws unless the configuration yields exactly one memory appender.
            Memory = LogManager.GetRepository().GetAppenders().OfType<MemoryAppender>().Single();
        }

        readonly IMonitoringService service = new Log4NetMonitoringService();

        public Log4NetMonitoringServiceTests()
        {
            Memory.Clear();
        }

        static Func<string> Unreachable()
        {
            // Any call of the returned delegate throws and fails the test.
            return () => { throw new InvalidOperationException("text built for a disabled level"); };
        }

        static FeedTick Tick(int offsetMs)
        {
            // offsetMs shifts the tick time from now. A negative value makes the tick already old
            // when it is registered, and a positive one puts it in the future.
            return new FeedTick("EURUSD", DateTime.UtcNow.AddMilliseconds(offsetMs), 1.1m, 1, 1.2m, 1);
        }

        // Moves the helper's period start back past LogPeriod, as if the minutes had gone by.
        static void EndPeriod(QuoteStatisticHelper helper)
        {
            // LogPeriod is used as minutes here. The extra minute keeps the start past the period
            // even if time passes before the next call.
            typeof(QuoteStatisticHelper).GetProperty("Timestamp").SetValue(helper, DateTime.UtcNow.AddMinutes(-helper.LogPeriod - 1));
        }

        [Fact]
        public void LoggerWritesTextToTheConfiguredAppender()
        {
            service.GetLogger<Log4NetMonitoringServiceTests>().Info(() => "started");

            var e = Assert.Single(Memory.GetEvents());
            Assert.Equal(typeof(Log4NetMonitoringServiceTests).FullName, e.LoggerName);
            Assert.Equal(Level.Info, e.Level);
            Assert.Equal("started", e.RenderedMessage);
        }

        [Fact]
        public void LevelBelowConfiguredOneNeitherWritesNorBuildsText()
        {
            var logger = service.GetLogger("component", "Quiet");
            logger.Debug(Unreachable());
            logger.Event(SeverityCodes.Debug, Unreachable(), Unreachable());

            Assert.Empty(Memory.GetEvents());
        }

        /// <summary>
        /// Severity maps onto log4net levels, and NotifyWithSMS logs at INFO. Only the text
        /// delegate becomes the message; the subject does not appear in it.
        /// </summary>
        [Theory]
        [InlineData(SeverityCodes.Info, "INFO")]
        [InlineData(SeverityCodes.Warning, "WARN")]
        [InlineData(SeverityCodes.ErrorWithSMS, "ERROR")]
        [InlineData(SeverityCodes.Fatal, "FATAL")]
        [InlineData(SeverityCodes.NotifyWithSMS, "INFO")]
        public void EventLogsTextAtTheLevelOfItsSeverityBand(SeverityCodes severity, string level)
        {
            var error = new InvalidOperationException("cause");
            service.GetLogger("Events").Event(severity, () => "subject", () => "text", error, TimeSpan.FromSeconds(1));

            var e = Assert.Single(Memory.GetEvents());
            Assert.Equal(level, e.Level.Name);
            Assert.Equal("text", e.RenderedMessage);
            Assert.Same(error, e.ExceptionObject);
        }

        [Theory]
        [InlineData(-100, 1)]  // 100 ms old: over the 40 ms limit
        [InlineData(60000, 0)] // a minute ahead (clock skew): counts as no delay
        public void TotalTicksSummaryWarnsOnlyOfLongTicks(int offsetMs, int warnings)
        {
            var helper = new QuoteStatisticHelper("EURUSD feed", service);
            // The first registration opens the period and logs nothing on its own.
            helper.RegisterTotalTicks(Tick(offsetMs));
            Assert.Empty(Memory.GetEvents());

            EndPeriod(helper);
            // This registration comes after the period ended and is counted in the closing
            // summary, giving total = 2. Ticks 100 ms old are both long, so the summary shows long
            // = 2 and a WARN line follows; ticks from the future count as long = 0, and only the
            // INFO line is written.
            helper.RegisterTotalTicks(Tick(offsetMs));
            helper.RegisterTotalTicks(Tick(offsetMs)); // a new period: nothing until it ends

            var events = Memory.GetEvents();
            Assert.Equal(1 + warnings, events.Length);
            Assert.Equal(Level.Info, events[0].Level);
            Assert.StartsWith("EURUSD feed [long = " + 2 * warnings + ", total = 2, avg = ", events[0].RenderedMessage);
            if (warnings > 0)
            {
                Assert.Equal(Level.Warn, events[1].Level);
                Assert.StartsWith("Quotes handled too long [long = 2, total = 2, avg = ", events[1].RenderedMessage);
            }
        }

        [Fact]
        public void DeltaTicksSummaryMeasuresFromLastProcessing()
        {
            var helper = new QuoteStatisticHelper("EURUSD delta", service);
            var tick = Tick(-100);
            helper.RegisterDeltaTicks(tick); // first pass: measured from the tick time
            Assert.True(tick.LastProcessedTime > tick.Time);

            EndPeriod(helper);
            // From the second pass on, the delay is measured from LastProcessedTime. The summary's
            // max is still at least 100 because the first pass saw a tick that was already 100 ms
            // old.
            helper.RegisterDeltaTicks(tick);

            var e = Assert.Single(Memory.GetEvents());
            Assert.Equal(Level.Info, e.Level);
            var m = Regex.Match(e.RenderedMessage, @"^EURUSD delta \[avg = (\S+)ms, max = (\S+)ms\]$");
            Assert.True(m.Success, e.RenderedMessage);
            Assert.True(double.Parse(m.Groups[2].Value, CultureInfo.CurrentCulture) >= 100);
        }
    }

    public class NullMonitoringServiceTests
    {
        [Fact]
        public void DiscardsLogsAndKeepsStatesAndCountersAtRest()
        {
            // Nothing the null service returns reacts to use. Logger delegates are never called, a
            // state stays Normal after ChangeState, each registration returns a new object, and a
            // counter reports 0 though it was given a function returning 5.
            IMonitoringService mon = new NullMonitoringService();
            var logger = mon.GetLogger<NullMonitoringServiceTests>("component");
            Func<string> text = () => { throw new InvalidOperationException("text built"); };
            logger.Fatal(text);
            logger.Event(SeverityCodes.Error, text, text);

            var state = mon.RegisterMonitoringState(null, "engine", TimeSpan.FromSeconds(1));
            state.ChangeState(StateCodes.Broken, SeverityCodes.Error, "failed");
            Assert.Equal(StateCodes.Normal, state.State);
            Assert.False(state.Timeout);
            Assert.NotSame(state, mon.RegisterMonitoringState(null, "engine"));

            var counter = mon.RegisterPerformanceCounter(null, "ticks", () => 5);
            Assert.Equal(0, counter.LastValue);
            Assert.Equal(0, counter.Function());
        }
    }
}
