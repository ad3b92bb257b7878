/*
 * Caches bid and ask prices per symbol and integer time key, fetching a missing side from the
 * DataFeed only on first use. GetQuote is the single entry point: it looks up the (symbol, time)
 * entry, fills whichever side is still NaN through RequestForQuote and stores it back. Nothing in
 * the class removes entries, so the cache grows with every new key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelveRel.Extended;

namespace SelveRel.OneClickTrading.NET.Core
{
    internal class QuoteStorage
    {
        #region Constructor

        internal QuoteStorage(DataFeed instance)
        {
            _instance = instance;
            _storage = new Dictionary<Tuple<string, int>, BidAndAsk>();
        }

        #endregion

        #region Private implementation

        #region Fields

        /// <summary>
        /// Collection of stored quotes. Every entry related to symbol and time
        /// </summary>
        private Dictionary<Tuple<string, int>, BidAndAsk> _storage;
        
        private DataFeed _instance;

        #endregion
        
        /// <summary>
        /// Reads the close of the first one-second bar that Bars returns for the symbol and price
        /// side at normalisedTime; NaN when there is no bar or the first equals default(Bar).
        /// </summary>
        private double RequestForQuote(string symbol, DateTime normalisedTime, bool isBid)
        {
            PriceType type = (isBid) ? PriceType.Bid : PriceType.Ask;

            var bars = new Bars(_instance, symbol, type, BarPeriod.S1, normalisedTime, -1);

            if (bars.Any())
            {
                Bar bar = bars.First();

                if (bar == default(Bar))
                {
                    return Double.NaN;
                }

                return bar.Close;
            }

            return Double.NaN;
        }

        #endregion

        #region Internal implementation

        /// <summary>
        /// The key holds only symbol and time, so callers must always pair a given time with the
        /// same normalisedTime. A failed fetch stores NaN, which still means not fetched, so the
        /// next call for that side asks the feed again.
        /// </summary>
        internal double GetQuote(string symbol, int time, DateTime normalisedTime, bool isBid)
        {            
            var key = Tuple.Create(symbol, time);
            
            BidAndAsk quote;

            if (_storage.TryGetValue(key, out quote))
            {
                if (isBid)
                {
                    if (Double.IsNaN(quote.Bid))
                    {
                        quote.Bid = RequestForQuote(symbol, normalisedTime, isBid);
                        _storage[key] =  quote;
                    }
                    
                    return quote.Bid;
                }
                
                if (Double.IsNaN(quote.Ask))
                {                    
                    quote.Ask = RequestForQuote(symbol, normalisedTime, isBid);
                    _storage[key] = quote;
                }
                
                return quote.Ask;
            }
            
            quote = new BidAndAsk();
            
            var value = RequestForQuote(symbol, normalisedTime, isBid);
            if (isBid)
            {
                quote.Bid = value;
            }
            else
            {
                quote.Ask = value;
            }

            _storage.Add(key, quote);

            return value;
        }

        #endregion

        #region Nested Types


        /// <summary>
        /// NaN in either side marks a price not yet fetched.
        /// </summary>
        private class BidAndAsk
        {
            internal double Bid { get; set; }

            internal double Ask { get; set; }

            internal BidAndAsk()
            {
                Bid = Double.NaN;
                Ask = Double.NaN;
            }
        }

        #endregion
    }
}
