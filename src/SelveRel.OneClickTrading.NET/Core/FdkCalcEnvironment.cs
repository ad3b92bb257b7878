/*
 * Keeps one FinancialCalculator in step with the feed and the trading account. The constructor
 * registers a fixed set of currencies. AddSymbols replaces the symbols and drops prices,
 * UpdateAccount replaces the single account, UpdateOrders replaces its trades, and AddTick stores
 * bid/ask prices. CalcMargin runs the calculation and reads margin from the first account. Each
 * method used after construction holds _calcLocker, so updates and calculation do not interleave.
 */
using System.Collections.Generic;
using System.Linq;
using SelveRel.Extended;
using SelveRel.Extended.Events;
using SelveRel.Extended.Financial;
using SelveRel.OneClickTrading.NET.Core.Settings;

namespace SelveRel.OneClickTrading.NET.Core
{
    public class FdkCalcEnvironment
    {
        
        readonly FinancialCalculator _calculator;

        private object _calcLocker = new object();
       
        public FdkCalcEnvironment()
        {
            lock (_calcLocker)
            {
                _calculator = new FinancialCalculator();
                AddMajorCurrencies();
            }
        }

        /// <summary>
        /// Registers a fixed list of currencies at construction, under the constructor's lock.
        /// </summary>
        private void AddMajorCurrencies()
        {
            string[] majors = new[] {"USD", "EUR", "GBP", "CHF", "JPY", "BTC", "MBT"};
            foreach (var major in majors)
            {
                DoAddCurrency(major);
            }
        }

        /// <summary>
        /// Adds the currency only if absent, so repeated calls cause no duplicates.
        /// </summary>
        private void DoAddCurrency(string currency)
        {
            if (!_calculator.Currencies.Contains(currency))
            {
                _calculator.Currencies.Add(currency);
            }
        }

        /// <summary>
        /// Symbols are registered under MetaSymbolName, the same name AddTick uses for prices; old
        /// prices are dropped together with the old symbols.
        /// </summary>
        internal void AddSymbols(Dictionary<string, Symbol> symbols)
        {
            lock (_calcLocker)
            {
                _calculator.Prices.Clear();
                _calculator.Symbols.Clear();
                foreach (var symbol in symbols)
                {
                    var s = new SymbolEntry(_calculator, symbol.Value.MetaSymbolName,
                        symbol.Value.ProfitCurrency, symbol.Value.MarginCurrency);
                    s.ContractSize = symbol.Value.ContractSize;
                    s.Hedging = symbol.Value.MarginHedge;
                    s.MarginCalcMode = symbol.Value.MarginCalcMode.ToFdkMarginMode();
                    s.MarginFactor = symbol.Value.MarginFactor;
                    _calculator.Symbols.Add(s);
                }
            }
        }

        /// <summary>
        /// Replaces any existing account with one gross account tagged by the account number;
        /// UpdateOrders and CalcMargin work only on this first account.
        /// </summary>
        internal void UpdateAccount(Parameters parameters)
        {
            lock (_calcLocker)
            {
                var acc = new AccountEntry(_calculator);
                acc.Type = AccountType.Gross;
                acc.Tag = parameters.AccountNumber;
                _calculator.Accounts.Clear();
                _calculator.Accounts.Add(acc);
            }
        }

        internal void UpdateOrders(OrdersInfo ordersInfo, string symbolPostfix)
        {
            lock (_calcLocker)
            {
                var account = _calculator.Accounts[0];

                account.Currency = ordersInfo.AccCurrency;
                account.Leverage = ordersInfo.Leverage;
                // Trades are rebuilt from the snapshot on each call, not merged.
                account.Trades.Clear();

                foreach (var meta_order in ordersInfo._arOrders)
                {
                    var tre = meta_order.OrderType.OrderTypeToTradeRecordType();
                    var trs = meta_order.OrderType.OrderTypeToTradeRecordSide();
                    // The trade symbol is the order's meta symbol cut according to its margin
                    // mode, plus the postfix.
                    var symb = meta_order.Symbol.GetCutSymbolNameByMetaSymbolName(meta_order.MarginCalcMode) + symbolPostfix;
                    var trade_info1 = new TradeEntry(account, tre, trs, symb, meta_order.OrderVolume, meta_order.OrderOpenPrice); 
                    account.Trades.Add(trade_info1);
                }
            }
        }

        internal void AddTick(Dictionary<string, Symbol> symbols, TickEventArgs e)
        {
            lock (_calcLocker)
            {
                // A known feed name is translated to its meta name; an unknown one is stored under
                // the raw tick name.
                string symbol = symbols.ContainsKey(e.Tick.Symbol) ? symbols[e.Tick.Symbol].MetaSymbolName : e.Tick.Symbol;
                _calculator.Prices.Update(symbol, e.Tick.Bid, e.Tick.Ask);
            }
        }

        /// <summary>
        /// Both outputs stay 0 when there is no account, symbol, price or trade, when Calculate
        /// throws, or when the account is not Ready; null values from the account also become 0.
        /// </summary>
        internal void CalcMargin(out double margin, out double marginLevel)
        {
            margin = 0;
            marginLevel = 0;
            lock (_calcLocker)
            {
                if (_calculator.Accounts.Count < 1 ||
                    _calculator.Symbols.Count < 1 ||
                    !_calculator.Prices.Any() ||
                    _calculator.Accounts[0].Trades.Count < 1)
                {
                    return;
                }
            
                try
                {
                    _calculator.Calculate();
                    var account = _calculator.Accounts[0];
                    if (account.AssetsStatus == AccountEntryStatus.Ready)
                    {
                        margin = account.Margin ?? 0;
                        marginLevel = account.MarginLevel ?? 0;
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }
    }
}
