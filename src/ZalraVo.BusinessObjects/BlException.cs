/*
 * Defines a business-logic exception family rooted at BlExpetion, which only passes its message to
 * Exception. Market configuration errors split into symbol and conversion configuration failures.
 * The quote and lookup failures also keep the symbol they concern.
 */
using System;

namespace ZalraVo.BusinessObjects
{
    public class BlExpetion : Exception
    {
        public BlExpetion(string msg)
            : base(msg)
        {
        }
    }

    public class MarketConfigurationException : BlExpetion
    {
        public MarketConfigurationException(string msg)
            : base(msg)
        {
        }
    }

    public class OffQuoteExpetion : BlExpetion
    {
        public string Symbol { get; private set;}

        /// <summary>
        /// The message becomes "Off Quotes: " plus the symbol, while Symbol keeps the bare value so
        /// handlers can read it without parsing text.
        /// </summary>
        public OffQuoteExpetion(string symbol)
            : base("Off Quotes: " + symbol)
        {
            Symbol = symbol;
        }
    }

    public class SymbolNotFoundException : BlExpetion
    {
        public string Symbol { get; private set; }

        /// <summary>
        /// Same pattern as OffQuoteExpetion, with the "Symbol Not Found: " prefix.
        /// </summary>
        public SymbolNotFoundException(string symbol)
            : base("Symbol Not Found: " + symbol)
        {
            Symbol = symbol;
        }
    }

    public class SymbolConfigException : MarketConfigurationException
    {
        public SymbolConfigException(string msg)
            : base(msg)
        {
        }
    }

    public class ConversionConfigException : MarketConfigurationException
    {
        public ConversionConfigException(string msg)
            : base(msg)
        {
        }
    }
}
