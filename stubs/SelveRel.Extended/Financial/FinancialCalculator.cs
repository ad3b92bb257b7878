// Stand-in for SelveRel.Extended's FinancialCalculator: the margin of gross accounts from their
// trades, the symbols' margin settings and the current prices, converted into the account's
// currency.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelveRel.Extended.Financial
{
    public class FinancialCalculator
    {
        public FinancialCalculator()
        {
            Currencies = new List<string>();
            Prices = new PriceCollection();
            Symbols = new List<SymbolEntry>();
            Accounts = new List<AccountEntry>();
        }

        /// <summary>
        /// Currencies a conversion may pass through when no priced symbol links two currencies
        /// directly.
        /// </summary>
        public List<string> Currencies { get; private set; }

        public PriceCollection Prices { get; private set; }

        public List<SymbolEntry> Symbols { get; private set; }

        public List<AccountEntry> Accounts { get; private set; }

        public void Calculate()
        {
            foreach (AccountEntry account in Accounts)
                account.Calculate();
        }

        internal SymbolEntry FindSymbol(string name)
        {
            return Symbols.FirstOrDefault(symbol => symbol.Symbol == name);
        }

        /// <summary>
        /// The rate that turns an amount in one currency into the other: through a symbol that
        /// links them (its ask, or one over its bid the other way round), else through one of
        /// Currencies; null when no priced symbols link them.
        /// </summary>
        internal double? ConversionRate(string from, string to)
        {
            double? rate = DirectRate(from, to);
            if (rate.HasValue)
                return rate;

            foreach (string bridge in Currencies)
            {
                double? first = DirectRate(from, bridge);
                double? second = DirectRate(bridge, to);
                if (first.HasValue && second.HasValue)
                    return first * second;
            }
            return null;
        }

        private double? DirectRate(string from, string to)
        {
            if (from == to)
                return 1;

            foreach (SymbolEntry symbol in Symbols)
            {
                PriceEntry price;
                if (!Prices.TryGet(symbol.Symbol, out price))
                    continue;
                if (symbol.MarginCurrency == from && symbol.ProfitCurrency == to)
                    return price.Ask;
                if (symbol.MarginCurrency == to && symbol.ProfitCurrency == from)
                    return 1 / price.Bid;
            }
            return null;
        }
    }

    public class PriceEntry
    {
        internal PriceEntry(double bid, double ask)
        {
            Bid = bid;
            Ask = ask;
        }

        public double Bid { get; private set; }

        public double Ask { get; private set; }
    }

    /// <summary>
    /// The latest bid and ask per symbol.
    /// </summary>
    public class PriceCollection : IEnumerable<PriceEntry>
    {
        private readonly Dictionary<string, PriceEntry> _prices = new Dictionary<string, PriceEntry>();

        public void Update(string symbol, double bid, double ask)
        {
            _prices[symbol] = new PriceEntry(bid, ask);
        }

        public void Clear()
        {
            _prices.Clear();
        }

        /// <summary>
        /// A symbol with a missing side (NaN) has no usable price.
        /// </summary>
        internal bool TryGet(string symbol, out PriceEntry price)
        {
            return _prices.TryGetValue(symbol, out price) && !double.IsNaN(price.Bid) && !double.IsNaN(price.Ask);
        }

        public IEnumerator<PriceEntry> GetEnumerator()
        {
            return _prices.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
