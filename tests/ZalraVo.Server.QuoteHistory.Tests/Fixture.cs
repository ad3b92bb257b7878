using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using ZalraVo.Common.Time;
using ZalraVo.Server.Monitoring;
using ZalraVo.Server.QuoteHistory.Caching;
using ZalraVo.Server.QuoteHistory.Engine;
using ZalraVo.Server.QuoteHistory.Store.SQLite;

namespace ZalraVo.Server.QuoteHistory.Tests
{
    /// <summary>
    /// The cache the host hands in: one dictionary, key prefixes per wrapper; null reads are not kept.
    /// </summary>
    public sealed class Cache : ICache
    {
        private readonly ConcurrentDictionary<string, object> items;
        private readonly string prefix;

        public Cache() : this(new ConcurrentDictionary<string, object>(), "") { }

        private Cache(ConcurrentDictionary<string, object> items, string prefix)
        {
            this.items = items;
            this.prefix = prefix;
        }

        public object GetOrAdd(string key, Func<string, object> valueFactory)
        {
            object value;
            if (items.TryGetValue(prefix + key, out value))
                return value;
            value = valueFactory(key);
            if (value != null)
                items[prefix + key] = value;
            return value;
        }

        public void AddOrUpdate(string key, object value) { items[prefix + key] = value; }

        public void Remove(string key) { object value; items.TryRemove(prefix + key, out value); }

        public ICache CreateWrapper(string keyPrefix) { return new Cache(items, prefix + keyPrefix + "|"); }
    }

    /// <summary>
    /// A SQLite store in a temporary folder, removed on dispose, and the managers opened on it.
    /// </summary>
    public sealed class Store : IDisposable
    {
        public const string Symbol = "EURUSD";
        public static readonly Periodicity M1 = new Periodicity(TimeInterval.Minute, 1);
        public static readonly Periodicity H1 = new Periodicity(TimeInterval.Hour, 1);
        public static readonly DateTime Start = new DateTime(2015, 3, 2, 10, 0, 0);
        public static readonly DateTime End = Start.AddDays(3);
        public static readonly IMonitoringService Monitoring = new NullMonitoringService();

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "qh-" + Guid.NewGuid().ToString("N"));
        public readonly SQLiteHistoryStore History;
        public readonly Dictionary<Periodicity, TimeInterval> Periodicities = new Dictionary<Periodicity, TimeInterval> { { M1, TimeInterval.Day }, { H1, TimeInterval.Day } };
        private readonly List<IDisposable> opened = new List<IDisposable>();

        /// <summary>
        /// Mono 6.8 may miss the e_sqlite3 dllmap when the native library is first bound on several
        /// threads at once (parallel tests, parallel symbol opening), so it is bound here once.
        /// </summary>
        static Store()
        {
            new SQLiteConnection().Dispose();
        }

        public Store()
        {
            History = new SQLiteHistoryStore(Folder, Monitoring);
        }

        public HistoryManager Open(bool level2 = true, params string[] symbols)
        {
            var manager = new HistoryManager(History, new HashSet<string>(symbols.Length > 0 ? symbols : new[] { Symbol }), Periodicities, level2, new Cache(), true, true, Monitoring, null);
            opened.Add(manager);
            return manager;
        }

        public void Dispose()
        {
            try
            {
                foreach (var item in opened)
                    item.Dispose();
            }
            finally
            {
                Directory.Delete(Folder, true);
            }
        }

        /// <summary>
        /// count ticks every step seconds from start with two bid and two ask levels; prices walk up
        /// and down.
        /// </summary>
        public static FeedTick[] Ticks(int count, int step = 10, DateTime? start = null, string symbol = Symbol)
        {
            return Enumerable.Range(0, count).Select(i =>
            {
                var bid = 1.1000m + (i % 7) * 0.0001m - (i % 3) * 0.0002m;
                return new FeedTick(symbol, (start ?? Start).AddSeconds(i * step), new[]
                {
                    new FeedLevel2Record { Type = FxPriceType.Bid, Price = bid, Volume = 1000000 + i },
                    new FeedLevel2Record { Type = FxPriceType.Bid, Price = bid - 0.0001m, Volume = 2500000.5 },
                    new FeedLevel2Record { Type = FxPriceType.Ask, Price = bid + 0.0002m, Volume = 500000 },
                    new FeedLevel2Record { Type = FxPriceType.Ask, Price = bid + 0.0003m, Volume = 750000 }
                });
            }).ToArray();
        }

        /// <summary>
        /// The bars the ticks make at a periodicity from their best prices, built here.
        /// </summary>
        public static HistoryBar[] Bars(IEnumerable<FeedTick> ticks, Periodicity periodicity, FxPriceType type)
        {
            return Bars(ticks.Select(t => new HistoryBar(t.Time, t.GetRecord(type).Price)), periodicity);
        }

        public static HistoryBar[] Bars(IEnumerable<HistoryBar> bars, Periodicity periodicity)
        {
            return bars.GroupBy(b => periodicity.GetPeriodStartTime(b.Time)).Select(g => new HistoryBar
            {
                Time = g.Key, Open = g.First().Open, Close = g.Last().Close, Hi = g.Max(b => b.Hi), Low = g.Min(b => b.Low), Volume = (uint)g.Sum(b => b.Volume)
            }).ToArray();
        }

        /// <summary>
        /// Checks that the manager serves the ticks at the depth and the bid and ask bars they make.
        /// </summary>
        public void AssertServes(HistoryManager manager, FeedTick[] ticks, bool level2)
        {
            Assert.Equal(ticks.Select(t => t.GetValue(level2)), manager.QueryTickHistory(End, 1000, Symbol, level2).Items);
            foreach (var periodicity in Periodicities.Keys)
            foreach (var type in new[] { FxPriceType.Bid, FxPriceType.Ask })
                Assert.Equal(Bars(ticks, periodicity, type), manager.QueryBarHistory(End, 1000, Symbol, periodicity.ToString(), type).Items);
        }

        public static HistoryManager Append(HistoryManager manager, IEnumerable<FeedTick> ticks)
        {
            foreach (var tick in ticks)
                manager.Append(tick);
            return manager;
        }
    }
}
