// Stand-in for SelveRel.Extended's DataFeed: a quote session with a trading server. Instead of a
// FIX connection it logs on to the in-process TradingServer registered at the connection
// string's Address and Port, and raises its events on a thread of its own, in order.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using SelveRel.Extended.Events;

namespace SelveRel.Extended
{
    public class DataFeed
    {
        private readonly BlockingCollection<Action> _events = new BlockingCollection<Action>();
        private readonly object _sync = new object();
        private FixConnectionStringBuilder _connection;
        private TradingServer _session;

        public DataFeed(string connectionString)
        {
            Initialize(connectionString);
            Server = new DataFeedServer(this);
            var thread = new Thread(RaiseEvents) { IsBackground = true, Name = "DataFeed events" };
            thread.Start();
        }

        public event EventHandler<LogonEventArgs> Logon;
        public event EventHandler<LogoutEventArgs> Logout;
        public event EventHandler<SymbolInfoEventArgs> SymbolInfo;
        public event TickHandler Tick;

        /// <summary>
        /// Quote requests to the server this feed is logged on to.
        /// </summary>
        public DataFeedServer Server { get; private set; }

        /// <summary>
        /// Takes the settings of the next Start.
        /// </summary>
        public void Initialize(string connectionString)
        {
            _connection = new FixConnectionStringBuilder(connectionString);
        }

        /// <summary>
        /// Logs on: Logon and then SymbolInfo follow, or Logout when no server is found.
        /// </summary>
        public void Start()
        {
            lock (_sync)
            {
                if (_session != null)
                    return;

                TradingServer server = TradingServer.Find(_connection.Address, _connection.Port);
                if (server == null)
                {
                    Post(() => RaiseLogout(LogoutReason.NetworkError,
                        string.Format("No trading server at {0}:{1}", _connection.Address, _connection.Port)));
                    return;
                }
                _session = server;
                server.Logon(this);
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                if (_session == null)
                    return;

                _session.Logoff(this);
                _session = null;
                Post(() => RaiseLogout(LogoutReason.ClientInitiated, "Stopped by client"));
            }
        }

        internal TradingServer Session
        {
            get
            {
                lock (_sync)
                {
                    if (_session == null)
                        throw new InvalidOperationException("The data feed is not logged on");
                    return _session;
                }
            }
        }

        internal Quote[] History(string symbol)
        {
            lock (_sync)
            {
                return _session == null ? new Quote[0] : _session.History(symbol);
            }
        }

        internal void LoggedOn(SymbolInfo[] symbols)
        {
            Post(() =>
            {
                EventHandler<LogonEventArgs> logon = Logon;
                if (logon != null)
                    logon(this, new LogonEventArgs());

                EventHandler<SymbolInfoEventArgs> symbolInfo = SymbolInfo;
                if (symbolInfo != null)
                    symbolInfo(this, new SymbolInfoEventArgs(symbols));
            });
        }

        internal void LoggedOff(LogoutReason reason, string text)
        {
            lock (_sync)
            {
                _session = null;
            }
            Post(() => RaiseLogout(reason, text));
        }

        internal void Quote(Quote quote)
        {
            Post(() =>
            {
                TickHandler tick = Tick;
                if (tick != null)
                    tick(this, new TickEventArgs(quote));
            });
        }

        private void RaiseLogout(LogoutReason reason, string text)
        {
            EventHandler<LogoutEventArgs> logout = Logout;
            if (logout != null)
                logout(this, new LogoutEventArgs(reason, text));
        }

        private void Post(Action raise)
        {
            _events.Add(raise);
        }

        /// <summary>
        /// A handler that throws loses only its own event; the feed goes on.
        /// </summary>
        private void RaiseEvents()
        {
            foreach (Action raise in _events.GetConsumingEnumerable())
            {
                try
                {
                    raise();
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// The quote requests of one data feed; each throws when the feed is not logged on or a symbol
    /// is unknown to the server.
    /// </summary>
    public class DataFeedServer
    {
        private readonly DataFeed _feed;

        internal DataFeedServer(DataFeed feed)
        {
            _feed = feed;
        }

        /// <summary>
        /// Quotes of these symbols reach the feed with at most depth levels a side.
        /// </summary>
        public void SubscribeToQuotes(IEnumerable<string> symbols, int depth)
        {
            _feed.Session.Subscribe(_feed, symbols, depth);
        }

        public void UnsubscribeQuotes(IEnumerable<string> symbols)
        {
            _feed.Session.Unsubscribe(_feed, symbols);
        }
    }
}
