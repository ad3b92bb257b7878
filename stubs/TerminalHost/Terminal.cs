// Stand-in for the trading terminal, which cannot be had: turns the commands typed on its console
// into the terminal's events for the plug-in's adviser (through the native bridge) and into quotes
// of the trading server behind the plug-in's data feed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelveRel.Extended;

namespace TerminalHost
{
    public sealed class Terminal
    {
        /// <summary>
        /// Units in one lot of every symbol of the stand-in's trading server.
        /// </summary>
        public const int ContractSize = 100000;

        private const int MetaOrdersInfo = 3;
        private const int MetaSubscribeOnSymbol = 11;
        private const int MetaUnsubscribeOnSymbol = 12;

        private static readonly string[] OrderTypes = { "buy", "sell", "buylimit", "selllimit", "buystop", "sellstop" };

        private readonly NativeBridge _bridge;
        private readonly TradingServer _server;
        private readonly int _handle;
        private readonly Action<string> _print;

        public Terminal(NativeBridge bridge, TradingServer server, int handle, Action<string> print)
        {
            _bridge = bridge;
            _server = server;
            _handle = handle;
            _print = print;
        }

        /// <summary>
        /// The trading server at address:port with forex symbols named as in "EURUSD,GBPUSD" (or "EUR/USD"):
        /// margin currency first, profit currency last.
        /// </summary>
        public static TradingServer CreateServer(string addressAndPort, string symbols)
        {
            string[] server = addressAndPort.Split(':');
            var tradingServer = new TradingServer(server[0], int.Parse(server[1], CultureInfo.InvariantCulture));
            foreach (string name in symbols.Split(','))
            {
                string currencies = name.Replace("/", string.Empty);
                tradingServer.AddSymbol(new SymbolInfo
                {
                    Name = name,
                    Currency = currencies.Substring(0, 3),
                    SettlementCurrency = currencies.Substring(3, 3),
                    RoundLot = ContractSize,
                    MarginHedge = 0.5,
                    MarginCalcMode = MarginCalcMode.Forex,
                    MarginFactor = 1
                });
            }
            return tradingServer;
        }

        /// <summary>
        /// Runs one typed command; false once the adviser has been told to shut down.
        ///   subscribe SYMBOL DEPTH | unsubscribe SYMBOL          (terminal symbols, e.g. EURUSD)
        ///   orders LEVERAGE EQUITY CURRENCY [SYMBOL TYPE LOTS PRICE]...   (TYPE buy, sell, buylimit, ...)
        ///   quote SYMBOL BID ASK [LEVELS]                        (server symbols, e.g. EURUSD)
        ///   quit
        /// </summary>
        public bool Execute(string line)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words.Length == 0 ? string.Empty : words[0])
                {
                    case "":
                        return true;
                    case "subscribe":
                        int depth = int.Parse(words[2], CultureInfo.InvariantCulture);
                        Send(MetaSubscribeOnSymbol, args => { args.WriteAString(words[1]); args.WriteInt32(depth); });
                        return true;
                    case "unsubscribe":
                        Send(MetaUnsubscribeOnSymbol, args => args.WriteAString(words[1]));
                        return true;
                    case "orders":
                        Orders(words);
                        return true;
                    case "quote":
                        Quote(words);
                        return true;
                    case "quit":
                        // A negative code ends the adviser's message loop.
                        if (!_bridge.Post(_handle, -1).Wait(5000))
                            _print("the plug-in did not take the shutdown");
                        return false;
                    default:
                        _print("unknown command: " + line);
                        return true;
                }
            }
            catch (Exception e)
            {
                _print(string.Format("cannot run '{0}': {1}", line, e.Message));
                return true;
            }
        }

        /// <summary>
        /// The next command waits until the adviser has dispatched this event.
        /// </summary>
        private void Send(int code, Action<SelveRel.Lrp.MemoryBuffer> answer)
        {
            if (!_bridge.Post(_handle, code, answer).Wait(5000))
                _print("the plug-in did not take message " + code);
        }

        /// <summary>
        /// The account's leverage, equity and currency and its orders, all opened now.
        /// </summary>
        private void Orders(string[] words)
        {
            int leverage = int.Parse(words[1], CultureInfo.InvariantCulture);
            double equity = double.Parse(words[2], CultureInfo.InvariantCulture);
            int now = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            var orders = new List<string[]>();
            for (int i = 4; i + 3 < words.Length; i += 4)
                orders.Add(words.Skip(i).Take(4).ToArray());

            Send(MetaOrdersInfo, args =>
            {
                args.WriteInt32(now);
                args.WriteInt32(leverage);
                args.WriteDouble(equity);
                args.WriteAString(words[3]);
                args.WriteInt32(orders.Count);
                foreach (string[] order in orders)
                {
                    int type = Array.IndexOf(OrderTypes, order[1].ToLowerInvariant());
                    args.WriteAString(order[0]);
                    args.WriteInt32(type < 0 ? int.Parse(order[1], CultureInfo.InvariantCulture) : type);
                    args.WriteInt32(0); // margin calculation mode: forex
                    args.WriteDouble(double.Parse(order[2], CultureInfo.InvariantCulture));
                    args.WriteInt32(now);
                    args.WriteDouble(double.Parse(order[3], CultureInfo.InvariantCulture));
                    args.WriteDouble(ContractSize);
                    args.WriteDouble(0); // initial margin and tick size are not kept here
                    args.WriteDouble(0);
                }
            });
        }

        /// <summary>
        /// Publishes a book of LEVELS levels a side (1 by default), one step of the bid's last
        /// decimal apart, the best level holding 1,000,000 and each further one 1,000,000 more.
        /// </summary>
        private void Quote(string[] words)
        {
            decimal bid = decimal.Parse(words[2], CultureInfo.InvariantCulture);
            decimal ask = decimal.Parse(words[3], CultureInfo.InvariantCulture);
            int levels = words.Length > 4 ? int.Parse(words[4], CultureInfo.InvariantCulture) : 1;
            var step = new decimal(1, 0, 0, false, (byte)((decimal.GetBits(bid)[3] >> 16) & 0xFF));

            var bids = new QuoteEntry[levels];
            var asks = new QuoteEntry[levels];
            for (int i = 0; i < levels; i++)
            {
                bids[i] = new QuoteEntry { Price = (double)(bid - i * step), Volume = (i + 1) * 1000000 };
                asks[i] = new QuoteEntry { Price = (double)(ask + i * step), Volume = (i + 1) * 1000000 };
            }
            _server.Publish(words[1], bids, asks);
        }
    }
}
