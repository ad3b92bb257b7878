// Stand-in for the trading server behind SelveRel.Extended's DataFeed, which cannot be had: an
// in-process server registered under an address and port. It holds the symbols, logs feeds on,
// takes their quote subscriptions at a depth and publishes the quotes it is given to the feeds
// subscribed to them; it keeps the quotes as history for Bars.
using System;
using System.Collections.Generic;
using System.Linq;
using SelveRel.Extended.Events;

namespace SelveRel.Extended
{
    public sealed class TradingServer : IDisposable
    {
        /// <summary>
        /// Feeds reach a server only through this process-wide table, keyed by lowercased address
        /// and port, which DataFeed.Start searches in place of opening a FIX connection over the
        /// network. A feed therefore logs on only to a TradingServer created in the same process
        /// and not yet disposed.
        /// </summary>
        private static readonly Dictionary<string, TradingServer> Servers = new Dictionary<string, TradingServer>();

        private readonly object _sync = new object();
        private readonly List<SymbolInfo> _symbols = new List<SymbolInfo>();
        private readonly Dictionary<DataFeed, Dictionary<string, int>> _subscriptions = new Dictionary<DataFeed, Dictionary<string, int>>();
        private readonly Dictionary<string, List<Quote>> _history = new Dictionary<string, List<Quote>>();
        private readonly string _key;

        /// <summary>
        /// Feeds whose connection names this address and port log on here.
        /// </summary>
        public TradingServer(string address, int port)
        {
            _key = Key(address, port);
            lock (Servers)
            {
                if (Servers.ContainsKey(_key))
                    throw new InvalidOperationException(string.Format("{0}:{1} is already in use", address, port));
                Servers.Add(_key, this);
            }
        }

        public void AddSymbol(SymbolInfo symbol)
        {
            lock (_sync)
            {
                _symbols.Add(symbol);
                _history[symbol.Name] = new List<Quote>();
            }
        }

        /// <summary>
        /// Sends the book to every feed subscribed to the symbol, cut to the feed's depth.
        /// </summary>
        public void Publish(string symbol, QuoteEntry[] bids, QuoteEntry[] asks)
        {
            lock (_sync)
            {
                List<Quote> history;
                if (!_history.TryGetValue(symbol, out history))
                    throw new ArgumentException("Unknown symbol " + symbol, "symbol");

                var quote = new Quote(symbol, DateTime.UtcNow, bids, asks);
                history.Add(quote);
                foreach (var subscription in _subscriptions)
                {
                    int depth;
                    if (subscription.Value.TryGetValue(symbol, out depth))
                        subscription.Key.Quote(Cut(quote, depth));
                }
            }
        }

        /// <summary>
        /// Stops listening; every feed logged on here is logged out.
        /// </summary>
        public void Dispose()
        {
            lock (Servers)
            {
                Servers.Remove(_key);
            }
            DataFeed[] feeds;
            lock (_sync)
            {
                feeds = _subscriptions.Keys.ToArray();
                _subscriptions.Clear();
            }
            foreach (DataFeed feed in feeds)
                feed.LoggedOff(LogoutReason.ServerShutdown, "The server has shut down");
        }

        internal static TradingServer Find(string address, int port)
        {
            lock (Servers)
            {
                TradingServer server;
                return Servers.TryGetValue(Key(address, port), out server) ? server : null;
            }
        }

        internal static DateTime ToUtc(DateTime time)
        {
            return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
        }

        internal void Logon(DataFeed feed)
        {
            lock (_sync)
            {
                _subscriptions[feed] = new Dictionary<string, int>();
                feed.LoggedOn(_symbols.ToArray());
            }
        }

        internal void Logoff(DataFeed feed)
        {
            lock (_sync)
            {
                _subscriptions.Remove(feed);
            }
        }

        /// <summary>
        /// A new subscription, or one at another depth, gets the symbol's last quote at once.
        /// </summary>
        internal void Subscribe(DataFeed feed, IEnumerable<string> symbols, int depth)
        {
            lock (_sync)
            {
                Dictionary<string, int> subscription = SubscriptionOf(feed);
                string[] names = Known(symbols);
                foreach (string name in names)
                {
                    subscription[name] = depth;
                    List<Quote> history = _history[name];
                    if (history.Count > 0)
                        feed.Quote(Cut(history[history.Count - 1], depth));
                }
            }
        }

        internal void Unsubscribe(DataFeed feed, IEnumerable<string> symbols)
        {
            lock (_sync)
            {
                Dictionary<string, int> subscription = SubscriptionOf(feed);
                foreach (string name in Known(symbols))
                    subscription.Remove(name);
            }
        }

        internal Quote[] History(string symbol)
        {
            lock (_sync)
            {
                List<Quote> history;
                return _history.TryGetValue(symbol, out history) ? history.ToArray() : new Quote[0];
            }
        }

        private Dictionary<string, int> SubscriptionOf(DataFeed feed)
        {
            Dictionary<string, int> subscription;
            if (!_subscriptions.TryGetValue(feed, out subscription))
                throw new InvalidOperationException("The data feed is not logged on");
            return subscription;
        }

        private string[] Known(IEnumerable<string> symbols)
        {
            string[] names = symbols.ToArray();
            foreach (string name in names)
            {
                if (!_history.ContainsKey(name))
                    throw new ArgumentException("Unknown symbol " + name, "symbols");
            }
            return names;
        }

        private static Quote Cut(Quote quote, int depth)
        {
            return new Quote(quote.Symbol, quote.CreatingTime,
                quote.Bids.Take(depth).ToArray(), quote.Asks.Take(depth).ToArray());
        }

        private static string Key(string address, int port)
        {
            return (address ?? string.Empty).ToLowerInvariant() + ":" + port;
        }
    }
}
