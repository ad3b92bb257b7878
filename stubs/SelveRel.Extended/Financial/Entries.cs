// Stand-in for SelveRel.Extended's calculator entries: the symbols, accounts and trades a
// FinancialCalculator works on.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelveRel.Extended.Financial
{
    public enum AccountType
    {
        Gross
    }

    public enum AccountEntryStatus
    {
        /// <summary>
        /// Not calculated yet, or the account names a symbol the calculator lacks, has no leverage, or
        /// lacks a price needed for a trade or a currency conversion.
        /// </summary>
        NotCalculated,
        Ready
    }

    public class SymbolEntry
    {
        private readonly FinancialCalculator _calculator;

        public SymbolEntry(FinancialCalculator calculator, string symbol, string profitCurrency, string marginCurrency)
        {
            _calculator = calculator;
            Symbol = symbol;
            ProfitCurrency = profitCurrency;
            MarginCurrency = marginCurrency;
            MarginFactor = 1;
            Hedging = 1;
        }

        public string Symbol { get; private set; }

        public string ProfitCurrency { get; private set; }

        public string MarginCurrency { get; private set; }

        /// <summary>
        /// Units in one lot.
        /// </summary>
        public double ContractSize { get; set; }

        /// <summary>
        /// Share of the margin that hedged volume still needs: 0 none, 1 all of it.
        /// </summary>
        public double Hedging { get; set; }

        public double MarginFactor { get; set; }

        public MarginCalcMode MarginCalcMode { get; set; }

        /// <summary>
        /// A trade's margin in the account's currency, by the symbol's mode: Forex and Futures are
        /// held in the margin currency, Forex over the leverage; the CFD modes are priced at the
        /// market and held in the profit currency, CFD_Leverage over the leverage.
        /// </summary>
        internal double? Margin(TradeEntry trade, PriceEntry price, double leverage, string accountCurrency)
        {
            double amount = trade.Volume * ContractSize * MarginFactor;
            double marketPrice = trade.Side == TradeRecordSide.Buy ? price.Ask : price.Bid;
            switch (MarginCalcMode)
            {
                case MarginCalcMode.Forex:
                    return amount / leverage * _calculator.ConversionRate(MarginCurrency, accountCurrency);
                case MarginCalcMode.Futures:
                    return amount * _calculator.ConversionRate(MarginCurrency, accountCurrency);
                case MarginCalcMode.CFD_Leverage:
                    return amount * marketPrice / leverage * _calculator.ConversionRate(ProfitCurrency, accountCurrency);
                default:
                    return amount * marketPrice * _calculator.ConversionRate(ProfitCurrency, accountCurrency);
            }
        }

        /// <summary>
        /// A trade's floating profit in the account's currency, closed at the other side's price.
        /// </summary>
        internal double? Profit(TradeEntry trade, PriceEntry price, string accountCurrency)
        {
            double move = trade.Side == TradeRecordSide.Buy ? price.Bid - trade.Price : trade.Price - price.Ask;
            return move * trade.Volume * ContractSize * _calculator.ConversionRate(ProfitCurrency, accountCurrency);
        }
    }

    public class AccountEntry
    {
        private readonly FinancialCalculator _calculator;

        public AccountEntry(FinancialCalculator calculator)
        {
            _calculator = calculator;
            Trades = new List<TradeEntry>();
        }

        public AccountType Type { get; set; }

        public object Tag { get; set; }

        public string Currency { get; set; }

        public double Leverage { get; set; }

        public double Balance { get; set; }

        public List<TradeEntry> Trades { get; private set; }

        public AccountEntryStatus AssetsStatus { get; private set; }

        public double? Margin { get; private set; }

        /// <summary>
        /// Equity (balance plus floating profit) as a percentage of the margin; null without margin.
        /// </summary>
        public double? MarginLevel { get; private set; }

        /// <summary>
        /// Only market trades hold margin. Per symbol, the volume that buys and sells hedge needs
        /// the symbol's Hedging share of its margin.
        /// </summary>
        internal void Calculate()
        {
            Margin = null;
            MarginLevel = null;
            AssetsStatus = AccountEntryStatus.NotCalculated;
            if (!(Leverage > 0))
                return;

            double margin = 0;
            double profit = 0;
            foreach (var trades in Trades.Where(trade => trade.Type == TradeRecordType.Market).GroupBy(trade => trade.Symbol))
            {
                SymbolEntry symbol = _calculator.FindSymbol(trades.Key);
                if (symbol == null)
                    return;

                PriceEntry price;
                if (!_calculator.Prices.TryGet(trades.Key, out price))
                    return;

                var volume = new Dictionary<TradeRecordSide, double> { { TradeRecordSide.Buy, 0 }, { TradeRecordSide.Sell, 0 } };
                var sideMargin = new Dictionary<TradeRecordSide, double> { { TradeRecordSide.Buy, 0 }, { TradeRecordSide.Sell, 0 } };
                foreach (TradeEntry trade in trades)
                {
                    double? tradeMargin = symbol.Margin(trade, price, Leverage, Currency);
                    double? tradeProfit = symbol.Profit(trade, price, Currency);
                    if (!tradeMargin.HasValue || !tradeProfit.HasValue)
                        return;
                    volume[trade.Side] += trade.Volume;
                    sideMargin[trade.Side] += tradeMargin.Value;
                    profit += tradeProfit.Value;
                }

                double hedged = Math.Min(volume[TradeRecordSide.Buy], volume[TradeRecordSide.Sell]);
                foreach (TradeRecordSide side in volume.Keys)
                {
                    if (volume[side] > 0)
                        margin += sideMargin[side] * (volume[side] - hedged + hedged * symbol.Hedging) / volume[side];
                }
            }

            Margin = margin;
            MarginLevel = margin > 0 ? (Balance + profit) / margin * 100 : (double?)null;
            AssetsStatus = AccountEntryStatus.Ready;
        }
    }

    public class TradeEntry
    {
        /// <summary>
        /// Volume in lots; price is the open price.
        /// </summary>
        public TradeEntry(AccountEntry account, TradeRecordType type, TradeRecordSide side, string symbol, double volume, double price)
        {
            Type = type;
            Side = side;
            Symbol = symbol;
            Volume = volume;
            Price = price;
        }

        public TradeRecordType Type { get; private set; }

        public TradeRecordSide Side { get; private set; }

        public string Symbol { get; private set; }

        public double Volume { get; private set; }

        public double Price { get; private set; }
    }
}
