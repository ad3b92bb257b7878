/*
 * Integration tests for the client's new-version notice and its log writer, run in the shared
 * "stand" collection. The version test overwrites the version file named by the proxy's settings
 * and lets the checker raise its event. It passes that event to a fresh chart data model, checks
 * the message box, and restores the file afterwards. The log test writes from eight threads at
 * once and reads the lines back from every log file under the stand folder.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelveRel.OneClickTrading.NET.ChartModel;
using SelveRel.OneClickTrading.NET.Core;
using SelveRel.OneClickTrading.NET.Core.LogWriter;
using SelveRel.OneClickTrading.NET.Core.OCTL2Service;
using Xunit;

namespace SelveRel.OneClickTrading.NET.Tests
{
    [Collection("stand")]
    public class VersionAndLogTests
    {
        /// <summary>
        /// Asking for Stand makes xUnit build the collection's shared fixture before any test here
        /// runs; the instance itself is not kept.
        /// </summary>
        public VersionAndLogTests(Stand stand)
        {
        }

        [Fact]
        public void VersionCheck_NewerVersionOnTheService_IsShown_TheSameVersionIsNot()
        {
            string address, versionFile;
            Octl2ServiceProxy.GetVersionSettings("SYREVAN", out address, out versionFile);
            string file = new Uri(versionFile).LocalPath;
            string shipped = File.ReadAllText(file);
            var received = new BlockingCollection<NewVersionInfoEventArgs>();
            EventHandler<NewVersionInfoEventArgs> onVersion = (sender, e) => received.Add(e);
            VersionChecker.VersionInfoReceived += onVersion;
            try
            {
                File.WriteAllText(file, "2.15.1\n");
                VersionChecker.CheckVersion();
                NewVersionInfoEventArgs info;
                // The event may arrive on another thread, so the test waits up to ten seconds for
                // it instead of reading it at once.
                Assert.True(received.TryTake(out info, 10000));

                var dm = new ChartDataModel { MsgBoxUpdated = () => { } };
                dm.CheckVersion2(info);
                Assert.True(dm.IsMsgBoxVisible && dm.IsMsgBox_NewVerMsgVisible);
                Assert.Equal("New version: 2.15.1", dm.NewVersionMsg);
                Assert.Equal("Current version: 2.14", dm.CurrentVersionMsg);
                Assert.Equal(address, dm.NewVersionUri);

                dm = new ChartDataModel { MsgBoxUpdated = () => { } };
                dm.CheckVersion2(new NewVersionInfoEventArgs(address, shipped));
                Assert.False(dm.IsMsgBoxVisible);
            }
            finally
            {
                VersionChecker.VersionInfoReceived -= onVersion;
                // Putting the original text back keeps later tests in the collection from seeing
                // 2.15.1.
                File.WriteAllText(file, shipped);
            }
        }

        [Fact]
        public void LogWriter_AppendsTimedLinesFromManyThreadsToTheDaysFile()
        {
            string marker = Guid.NewGuid().ToString();
            Parallel.For(0, 8, i => LogFileWriter.WriteToLog(marker + " " + i));

            string[] lines = Directory.GetFiles(Path.Combine(Stand.Folder, "Logs"), "OCTL2-*.log")
                .SelectMany(File.ReadAllLines).Where(line => line.Contains(marker)).ToArray();
            Assert.Equal(8, lines.Length);
            Assert.All(lines, line => Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d(\.\d{1,4})? +" + marker + " [0-7]$", line));
            // The time field has a fixed width: date and seconds take 19 characters and an
            // optional fraction up to 5 more. Spaces pad the rest, so the marker always starts at
            // column 29.
            Assert.All(lines, line => Assert.Equal(29, line.IndexOf(marker)));
        }
    }
}
