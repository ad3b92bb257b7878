/*
 * Loads a CSV of quote ticks into a SQLite-backed HistoryManager, prints what it holds, then
 * copies that history into a second manager and compares the two. Main reads the symbol list from
 * the first line and builds the source manager with CreateManager. It prints each symbol's last
 * stored tick, then Append feeds in the file's ticks, skipping any already stored. For each symbol
 * it prints the three latest ticks and the M1 and H1 bid bars. A second manager under the "copy"
 * subfolder is synchronized from the source, and the bar counts of both are printed side by side.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using ZalraVo.Common.Time;
using ZalraVo.Server.Monitoring;
using ZalraVo.Server.QuoteHistory.Engine;
using ZalraVo.Server.QuoteHistory.Store.SQLite;

namespace QuoteHistory
{
    /// <summary>
    /// Does a hosting server's part for the quote-history engine: a history of the symbols that
    /// the file names, fed with its ticks, queried back, and copied into a second history through
    /// IHistorySource.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Tick times carry milliseconds and no zone; Append reads them as UTC.
        /// </summary>
        private const string TimeFormat = "yyyy-MM-dd'T'HH:mm:ss.fff";
        /// <summary>
        /// The two bar periodicities each manager stores, prints and compares; the same values are
        /// the keys of the storage levels in CreateManager.
        /// </summary>
        private static readonly Periodicity M1 = new Periodicity(TimeInterval.Minute, 1);
        private static readonly Periodicity H1 = new Periodicity(TimeInterval.Hour, 1);

        public static int Main(string[] args)
        {
            // Any count other than two arguments prints the usage line and returns exit code 1.
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: QuoteHistory.exe <data folder> <ticks.csv>");
                return 1;
            }

            // Prices print with '.' on any machine; parsing in Append names the invariant culture
            // on its own.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Log4NetMonitoringService.Configure();
            var monitoring = new Log4NetMonitoringService();
            // First line: "symbols,<symbol>,<symbol>…"; each later line: "<symbol>,<time>,<bid>,<ask>".
            var lines = File.ReadAllLines(args[1]);
            var symbols = new SortedSet<string>(lines[0].Split(',').Skip(1));

            using (var source = CreateManager(args[0], symbols, monitoring))
            {
                // Taken before appending, so Append can skip what earlier runs stored; the value
                // is null for a symbol with no ticks yet.
                var lastStored = symbols.ToDictionary(symbol => symbol, symbol => source.GetLastTick(symbol));
                foreach (var symbol in symbols)
                    Console.WriteLine("{0}: last stored tick {1}", symbol, lastStored[symbol] == null ? "none" : lastStored[symbol].Id.ToString());

                Append(source, lines, lastStored);

                foreach (var symbol in symbols)
                {
                    Console.WriteLine("{0} last ticks:", symbol);
                    // Asks for at most three ticks, queried from MaxTimeLimit, the upper bound of
                    // a whole-range query.
                    foreach (var tick in source.QueryTickHistory(Periodicity.MaxTimeLimit, 3, symbol, false).Items)
                        Console.WriteLine("  {0}  bid {1}  ask {2}", tick.Id, tick.BestBid.Price, tick.BestAsk.Price);
                    PrintBars(source, symbol, M1);
                    PrintBars(source, symbol, H1);
                }

                // The copy gets the same symbols and storage levels from CreateManager, but its
                // own store folder and its own cache.
                using (var copy = CreateManager(Path.Combine(args[0], "copy"), symbols, monitoring))
                {
                    // Afterwards the source and copy bar counts are printed side by side, so a
                    // difference shows at once.
                    copy.Synchronize(source, reloadMetadata: true, concurrentSymbolSync: false);
                    foreach (var symbol in symbols)
                        Console.WriteLine("{0} bars source/copy: M1 bid {1}/{2}, H1 bid {3}/{4}", symbol,
                            CountBars(source, symbol, M1), CountBars(copy, symbol, M1), CountBars(source, symbol, H1), CountBars(copy, symbol, H1));
                }
            }

            // Runs after both using blocks have disposed their managers, so logging stays open for
            // their whole lifetime.
            Log4NetMonitoringService.Shutdown();
            return 0;
        }

        /// <summary>
        /// Every call creates a new store and a new MemoryCache, so the source and the copy share
        /// no cached entries.
        /// </summary>
        private static HistoryManager CreateManager(string folder, ISet<string> symbols, IMonitoringService monitoring)
        {
            // Day is the one storage level that every part of the engine accepts.
            var storageLevels = new Dictionary<Periodicity, TimeInterval> { { M1, TimeInterval.Day }, { H1, TimeInterval.Day } };
            return new HistoryManager(new SQLiteHistoryStore(folder, monitoring), symbols, storageLevels, false, new MemoryCache(), false, true, monitoring, null);
        }

        /// <summary>
        /// Ticks up to the last one stored are skipped, as a restarted feed resumes after it; the
        /// engine's refusal of any other tick is printed and the feed goes on.
        /// </summary>
        private static void Append(HistoryManager manager, string[] lines, IDictionary<string, FeedTick> lastStored)
        {
            // These three counts add up to the number of data lines the loop reaches.
            int appended = 0, skipped = 0, refused = 0;
            for (var i = 1; i < lines.Length; i++)
            {
                var fields = lines[i].Split(',');
                var symbol = fields[0];
                // Parsed outside the try, so a malformed time stops the whole run instead of being
                // counted as refused.
                var time = DateTime.ParseExact(fields[1], TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                FeedTick last;
                // A symbol missing from the header has no entry and is never skipped. A tick at
                // the same time as the last stored one is skipped: with the last tick stored at
                // 10:00:00.500, a line at 10:00:00.500 is skipped and one at 10:00:00.501 is
                // appended.
                if (lastStored.TryGetValue(symbol, out last) && last != null && time <= last.Time)
                {
                    skipped++;
                    continue;
                }

                try
                {
                    // Each tick gets a single bid record and a single ask record, built from the
                    // third and fourth fields.
                    var level2 = new[]
                    {
                        new FeedLevel2Record { Type = FxPriceType.Bid, Price = decimal.Parse(fields[2], CultureInfo.InvariantCulture) },
                        new FeedLevel2Record { Type = FxPriceType.Ask, Price = decimal.Parse(fields[3], CultureInfo.InvariantCulture) }
                    };
                    // The id comes from the manager for this symbol and time; the later printouts
                    // show it as the tick's Id.
                    manager.Append(new FeedTick(symbol, manager.GetNextTickIdForAppending(symbol, time), level2));
                    appended++;
                }
                catch (Exception exception)
                {
                    refused++;
                    // The line number is 1-based and counts the header line.
                    Console.WriteLine("line {0} refused: {1}", i + 1, exception.Message);
                }
            }

            Console.WriteLine("ticks appended {0}, already stored {1}, refused {2}", appended, skipped, refused);
        }

        private static void PrintBars(HistoryManager manager, string symbol, Periodicity periodicity)
        {
            // At most 100 bid bars; the periodicity is passed by its acronym text, for example
            // "M1" or "H1".
            var bars = manager.QueryBarHistory(Periodicity.MaxTimeLimit, 100, symbol, periodicity.ToString(), FxPriceType.Bid).Items;
            Console.WriteLine("{0} {1} bid bars:", symbol, periodicity);
            foreach (var bar in bars)
                Console.WriteLine("  {0:yyyy-MM-dd HH:mm}  O {1}  H {2}  L {3}  C {4}  V {5}", bar.Time, bar.Open, bar.Hi, bar.Low, bar.Close, bar.Volume);
        }

        private static int CountBars(HistoryManager manager, string symbol, Periodicity periodicity)
        {
            // int.MaxValue as the limit makes the count cover every stored bid bar in the range.
            return manager.QueryBarHistory(Periodicity.MaxTimeLimit, int.MaxValue, symbol, periodicity.ToString(), FxPriceType.Bid).Items.Count;
        }
    }
}
