/*
 * Keeps a snapshot of the account and its open orders taken from a MetaOrdersInfoEventArgs, and
 * converts prices between currencies. Init copies the event's values, works out the offset between
 * the server clock and UTC, and only then stamps every order with a UTC open time, since the
 * stamping reads that offset. Equals tells whether a new event's orders match the stored ones
 * field by field. The static helpers find a conversion rate by trying direct, inverse and cross
 * pairs in the symbol dictionary and reading bid or ask prices through QuoteStorage.
 */
using SelveRel.Extended;
using System;
using System.Collections.Generic;
using System.Text;

namespace SelveRel.OneClickTrading.NET.Core
{
    internal class OrdersInfo : IEquatable<MetaOrdersInfoEventArgs>
    {
        #region Fields 
        
        /// <summary>
        /// Starts empty so Equals and the UTC loop work before Init; after Init it is the very
        /// array held by the event arguments, so the UTC stamps land on the same order objects the
        /// event carries.
        /// </summary>
        internal MetaOrder[] _arOrders = new MetaOrder[] {};

        #endregion

        #region Internal properties
        
        /// <summary>
        /// Server clock as whole seconds counted from _initTime; Init uses it only to derive
        /// TimeShift.
        /// </summary>
        private int ServerTime { get; set; }

        internal int Leverage { get; set; }

        internal double Equity { get; set; }

        internal string AccCurrency { get; set; }
        
        internal string SymbolPostfix { get; set; }
        
        /// <summary>
        /// Offset added to a server-clock timestamp to get UTC; recomputed by every Init.
        /// </summary>
        private TimeSpan TimeShift { get; set; }

        #endregion

        #region IEquatable<MetaOrdersInfoEventArgs> Members

        /// <summary>
        /// Orders are matched by position, so the same orders in another sequence count as
        /// different. Only symbol, type, open time, open price and volume are compared, so the UTC
        /// open time never affects the result.
        /// </summary>
        public bool Equals(MetaOrdersInfoEventArgs e)
        {
            MetaOrder[] arOrders = e.Orders;

            if (_arOrders.Length != arOrders.Length)
            {
                return false;
            }

            for (int i = 0; i < _arOrders.Length; i++)
            {
                if (_arOrders[i].Symbol != arOrders[i].Symbol
                    || _arOrders[i].OrderType != arOrders[i].OrderType
                    || _arOrders[i].OrderOpenTime != arOrders[i].OrderOpenTime
                    || _arOrders[i].OrderOpenPrice != arOrders[i].OrderOpenPrice
                    || _arOrders[i].OrderVolume != arOrders[i].OrderVolume)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Implementation

        internal void Init(MetaOrdersInfoEventArgs ordersInfo, string symbolPostfix)
        {
            ServerTime = ordersInfo.ServerTime;
            Leverage = ordersInfo.Leverage;
            Equity = ordersInfo.Equity;
            AccCurrency = ordersInfo.AccCurrency;
            _arOrders = ordersInfo.Orders;
            SymbolPostfix = symbolPostfix;

            // TimeShift has to be in place before InitOrdersUtcTime adds it to each order;
            // swapping these two calls would stamp the orders with the previous snapshot's offset.
            TimeShift = GetMetaTimeShiftToUTC(ServerTime);

            InitOrdersUtcTime();
        }

        internal void Clear()
        {
            ServerTime = 0;
            Leverage = 0;
            Equity = 0;
            AccCurrency = string.Empty;
            SymbolPostfix = string.Empty;
            _arOrders = new MetaOrder[] { };
        }

        private void InitOrdersUtcTime()
        {
            foreach (MetaOrder order in _arOrders)
            {
                // Example: an order opened at 13:00 by the server clock with a TimeShift of -3 h
                // gets 10:00 as its UTC open time.
                order.OrderOpenUtcTime = _initTime + TimeSpan.FromSeconds(order.OrderOpenTime) + TimeShift;
            }
        }

        /// <summary>
        /// Derives the server's offset from UTC by comparing the local clock, converted to UTC,
        /// with the server's current time, rounding the local-to-server gap to the nearest half
        /// hour so seconds of lag drop out. Example: local 12:00 at UTC+2, server 13:00:05 gives
        /// utcShift -2 h and metaShift -1 h 0 min 5 s, which rounds to -1 h, so the result is -3 h.
        /// </summary>
        private static TimeSpan GetMetaTimeShiftToUTC(int serverTime)
        {
            DateTime timeNow = DateTime.Now;
            DateTime timeNowUtc = TimeZoneInfo.ConvertTimeToUtc(timeNow);
            TimeSpan utcShift = timeNowUtc - timeNow;
            DateTime serverTimeDt = _initTime + TimeSpan.FromSeconds(serverTime);
            TimeSpan metaShift = timeNow - serverTimeDt;

            long frame30MinInTicks = TimeSpan.FromMinutes(30).Ticks;
            // The remainder is kept non-negative, so the gap is floored to a half-hour step
            // before the rounding step.
            long metaShiftTicksFrom30min = metaShift.Ticks % frame30MinInTicks;
            if (metaShiftTicksFrom30min < 0)
            {
                metaShiftTicksFrom30min += frame30MinInTicks;
            }

            metaShift = new TimeSpan(metaShift.Ticks - metaShiftTicksFrom30min);
            // A remainder of 15 min or more rounds up a half hour: -1 h 0 min 5 s leaves 29 min 55
            // s, floors to -1 h 30 min and ends at -1 h.
            if (metaShiftTicksFrom30min >= TimeSpan.FromMinutes(15).Ticks)
            {
                metaShift = new TimeSpan(metaShift.Ticks + frame30MinInTicks);
            }

            // Local-to-UTC plus server-to-local gives server-to-UTC.
            TimeSpan timeShift = utcShift + metaShift;

            return timeShift;
        }

        #endregion

        #region Private implementation

        /// <summary>
        /// Unix epoch with unspecified DateTimeKind; base for turning the server's second counts
        /// into DateTime values.
        /// </summary>
        private static DateTime _initTime = new DateTime(1970, 1, 1, 0, 0, 0);

        #endregion

        #region Static members

        /// <summary>
        /// Intermediate currencies for cross rates, tried in this order; the first one that yields
        /// two existing symbols decides the result.
        /// </summary>
        private static string[] arUsdEur = new [] { "USD", "EUR", "GBP", "CHF", "JPY", "BTC" };

        /// <summary>
        /// Returns how many units of zzz one unit of the instrument's first currency, or of the
        /// metal, is worth, or NaN when no route exists. Routes are tried in a fixed order and the
        /// first symbol found wins; names are looked up with symbolPostfix appended, so symbols
        /// must be keyed by postfixed names. iTime is the cache key for QuoteStorage,
        /// normalizedTime the moment fetched on a cache miss.
        /// </summary>
        private static double GetMarginRate(string xxxyyy, string symbolPostfix, string zzz, int iTime, DateTime normalizedTime, int orderType, Dictionary<string, Symbol> symbols, QuoteStorage quotes)
        {
            // True for order-type codes 0, 2 and 4; on that path the first quote of each route is
            // read with GetQuote's last argument false, which QuoteStorage turns into an Ask
            // request.
            bool isBid = ((orderType == 0) || (2 == orderType) || (4 == orderType));	// OP_BUY, OP_BUYLIMIT, OP_BUYSTOP

            string str, xxx, yyy;
            string xxxyyy_fix = xxxyyy + symbolPostfix;
            // Metal names match case-insensitively and are priced in USD, so only USD-zzz and
            // zzz-USD pairs are looked for; on a USD account the metal quote itself is the rate.
            if (xxxyyy.ToUpper() == "GOLD" || xxxyyy.ToUpper() == "SILVER")
            {
                yyy = "USD";

                if (zzz == yyy)
                {
                    if (isBid)
                    {
                        return quotes.GetQuote(xxxyyy_fix, iTime, normalizedTime, false);
                    }
                    else
                    {
                        return quotes.GetQuote(xxxyyy_fix, iTime, normalizedTime, true);
                    }
                }

                str = MakeSymbol(yyy, zzz, symbolPostfix);
                if (symbols.ContainsKey(str))
                {
                    if (isBid)
                    {
                        return quotes.GetQuote(xxxyyy_fix, iTime, normalizedTime, false) * quotes.GetQuote(str, iTime, normalizedTime, true);
                    }
                    else
                    {
                        return quotes.GetQuote(xxxyyy_fix, iTime, normalizedTime, true) * quotes.GetQuote(str, iTime, normalizedTime, true);
                    }
                }

                str = MakeSymbol(zzz, yyy, symbolPostfix);
                if (symbols.ContainsKey(str))
                {

                    if (isBid)
                    {
                        return quotes.GetQuote(xxxyyy_fix, iTime, normalizedTime, false) / quotes.GetQuote(str, iTime, normalizedTime, false);
                    }
                    else
                    {
                        return quotes.GetQuote(xxxyyy_fix, iTime, normalizedTime, true) / quotes.GetQuote(str, iTime, normalizedTime, false);
                    }
                }

                return Double.NaN;
            }

            // Names shorter than three characters make Substring throw
            // ArgumentOutOfRangeException.
            xxx = xxxyyy.Substring(0, 3);
            yyy = xxxyyy.Substring(3);

            if (xxx == zzz)
            {
                return 1;
            }

            // Direct pair, e.g. EURUSD for EUR into a USD account: its price is the rate.
            str = MakeSymbol(xxx, zzz, symbolPostfix);
            if (symbols.ContainsKey(str))
            {
                if (isBid)
                {
                    return quotes.GetQuote(str, iTime, normalizedTime, false);
                }
                else
                {
                    return quotes.GetQuote(str, iTime, normalizedTime, true);
                }
            }

            // Inverted pair: for USD into EUR with only EURUSD listed, the rate is 1 divided by
            // its price.
            str = MakeSymbol(zzz, xxx, symbolPostfix);
            if (symbols.ContainsKey(str))
            {
                if (isBid)
                {
                    return 1 / quotes.GetQuote(str, iTime, normalizedTime, true);
                }
                else
                {
                    return 1 / quotes.GetQuote(str, iTime, normalizedTime, false);
                }
            }

            // Through the quote currency: EURJPY into USD, with neither EURUSD nor USDEUR listed
            // but USDJPY present, gives EURJPY divided by USDJPY.
            str = MakeSymbol(yyy, zzz, symbolPostfix);
            if (symbols.ContainsKey(str))
            {
                if (isBid)
                {
                    return quotes.GetQuote(xxxyyy_fix, iTime, normalizedTime, false) * quotes.GetQuote(str, iTime, normalizedTime, true);
                }
                else
                {
                    return quotes.GetQuote(xxxyyy_fix, iTime, normalizedTime, true) * quotes.GetQuote(str, iTime, normalizedTime, true);
                }
            }

            str = MakeSymbol(zzz, yyy, symbolPostfix);
            if (symbols.ContainsKey(str))
            {
                if (isBid)
                {
                    return quotes.GetQuote(xxxyyy_fix, iTime, normalizedTime, false) / quotes.GetQuote(str, iTime, normalizedTime, false);
                }
                else
                {
                    return quotes.GetQuote(xxxyyy_fix, iTime, normalizedTime, true) / quotes.GetQuote(str, iTime, normalizedTime, false);
                }
            }

            // For each intermediate currency, try xxx and zzz each paired with it in either
            // orientation, requiring both symbols, and multiply or divide so the intermediate
            // cancels out.
            for (int i = 0; i < arUsdEur.Length; ++i)
            {
                string symbol1USD_EUR = MakeSymbol(xxx, arUsdEur[i], symbolPostfix);
                string symbol2USD_EUR = MakeSymbol(zzz, arUsdEur[i], symbolPostfix);

                if ((symbols.ContainsKey(symbol1USD_EUR)) && (symbols.ContainsKey(symbol2USD_EUR)))
                {
                    if (isBid)
                    {
                        return quotes.GetQuote(symbol1USD_EUR, iTime, normalizedTime, false) / quotes.GetQuote(symbol2USD_EUR, iTime, normalizedTime, false);
                    }
                    else
                    {
                        return quotes.GetQuote(symbol1USD_EUR, iTime, normalizedTime, true) / quotes.GetQuote(symbol2USD_EUR, iTime, normalizedTime, false);
                    }
                }

                symbol1USD_EUR = MakeSymbol(arUsdEur[i], xxx, symbolPostfix);
                symbol2USD_EUR = MakeSymbol(zzz, arUsdEur[i], symbolPostfix);

                if ((symbols.ContainsKey(symbol1USD_EUR)) && (symbols.ContainsKey(symbol2USD_EUR)))
                {
                    if (isBid)
                    {
                        return 1 / quotes.GetQuote(symbol1USD_EUR, iTime, normalizedTime, true) / quotes.GetQuote(symbol2USD_EUR, iTime, normalizedTime, false);
                    }
                    else
                    {
                        return 1 / quotes.GetQuote(symbol1USD_EUR, iTime, normalizedTime, false) / quotes.GetQuote(symbol2USD_EUR, iTime, normalizedTime, false);
                    }
                }

                symbol1USD_EUR = MakeSymbol(xxx, arUsdEur[i], symbolPostfix);
                symbol2USD_EUR = MakeSymbol(arUsdEur[i], zzz, symbolPostfix);

                if ((symbols.ContainsKey(symbol1USD_EUR)) && (symbols.ContainsKey(symbol2USD_EUR)))
                {
                    if (isBid)
                    {
                        return quotes.GetQuote(symbol1USD_EUR, iTime, normalizedTime, false) * quotes.GetQuote(symbol2USD_EUR, iTime, normalizedTime, true);
                    }
                    else
                    {
                        return quotes.GetQuote(symbol1USD_EUR, iTime, normalizedTime, true) * quotes.GetQuote(symbol2USD_EUR, iTime, normalizedTime, true);
                    }
                }

                symbol1USD_EUR = MakeSymbol(arUsdEur[i], xxx, symbolPostfix);
                symbol2USD_EUR = MakeSymbol(arUsdEur[i], zzz, symbolPostfix);

                if ((symbols.ContainsKey(symbol1USD_EUR)) && (symbols.ContainsKey(symbol2USD_EUR)))
                {
                    if (isBid)
                    {
                        return 1 / quotes.GetQuote(symbol1USD_EUR, iTime, normalizedTime, true) * quotes.GetQuote(symbol2USD_EUR, iTime, normalizedTime, true);
                    }
                    else
                    {
                        return 1 / quotes.GetQuote(symbol1USD_EUR, iTime, normalizedTime, false) * quotes.GetQuote(symbol2USD_EUR, iTime, normalizedTime, true);
                    }
                }
            }
            return Double.NaN;
        }

        /// <summary>
        /// Appends the postfix only when non-empty, so null and empty postfixes give the same name.
        /// </summary>
        private static string MakeSymbol(string xxx, string yyy, string symbolPostfix = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(xxx);
            sb.Append(yyy);

            if (!string.IsNullOrEmpty(symbolPostfix))
            {
                sb.Append(symbolPostfix);
            }
            
            return sb.ToString();
        }

        /// <summary>
        /// Returns 100 for the four metal names, case-insensitively, and 1 otherwise; a name with a
        /// postfix attached doesn't match and gets 1.
        /// </summary>
        internal static int GetMarginDivider(string symbol)
        {
            string name = symbol.ToUpper();
            if (name == "GOLD" || name == "SILVER" || name == "XAUUSD" || name == "XAGUSD")
            {
                return 100;
            }

            return 1;
        }

        /// <summary>
        /// Rate turning an amount in the instrument's profit currency into zzz: USD for metals,
        /// else the Symbol's ProfitCurrency when the postfixed name is listed, else the characters
        /// after the third. Example: EURJPY on a USD account builds JPYUSD; without JPYUSD listed,
        /// GetMarginRate finds USDJPY and returns 1 over its price. When the profit currency equals
        /// zzz the result is 1.
        /// </summary>
        internal static double GetQuoteAccountCurrencyRate(string xxxyyy, string symbolPostfix, string zzz, int iTime, DateTime normalizedTime, Dictionary<string, Symbol> symbols, QuoteStorage quotes)
        {
            var yyy = xxxyyy.ToUpper() == "GOLD" || xxxyyy.ToUpper() == "SILVER"
                             ? "USD"
                             : symbols.ContainsKey(xxxyyy + symbolPostfix) 
                                 ? symbols[xxxyyy + symbolPostfix].ProfitCurrency
                                 : xxxyyy.Substring(3);

            // No postfix here because GetMarginRate appends symbolPostfix itself when it composes
            // names.
            var zzzyyy = MakeSymbol(yyy, zzz);

            // Order type 1 is outside 0, 2 and 4, so the non-buy price side is used.
            return GetMarginRate(zzzyyy, symbolPostfix, zzz, iTime, normalizedTime, 1, symbols, quotes);
        }

        #endregion
    }
}
