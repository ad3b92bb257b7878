// Stand-in for SelveRel.Extended's quote types: one snapshot of a symbol's order book.
using System;

namespace SelveRel.Extended
{
    public class QuoteEntry
    {
        public double Price { get; set; }

        public double Volume { get; set; }
    }

    public class Quote
    {
        /// <summary>
        /// Bids best first (highest price), asks best first (lowest price); Bid and Ask are the
        /// best prices, NaN for an empty side.
        /// </summary>
        public Quote(string symbol, DateTime creatingTime, QuoteEntry[] bids, QuoteEntry[] asks)
        {
            Symbol = symbol;
            CreatingTime = creatingTime;
            Bids = bids;
            Asks = asks;
            Bid = bids.Length > 0 ? bids[0].Price : double.NaN;
            Ask = asks.Length > 0 ? asks[0].Price : double.NaN;
        }

        public string Symbol { get; private set; }

        public DateTime CreatingTime { get; private set; }

        public double Bid { get; private set; }

        public double Ask { get; private set; }

        public QuoteEntry[] Bids { get; private set; }

        public QuoteEntry[] Asks { get; private set; }
    }
}
