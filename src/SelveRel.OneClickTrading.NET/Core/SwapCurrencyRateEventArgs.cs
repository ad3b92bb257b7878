/*
 * Carries a buy and a sell swap rate for a symbol at a given time of day, with NaN rates stored as
 * 0. Two instances count as equal when the symbol, ITime and both rates match; DTime is not
 * compared.
 */
using System;

namespace SelveRel.OneClickTrading.NET.Core
{
    /// <summary>
    /// Represents event data for a swap currency rate.
    /// </summary>
    internal class SwapCurrencyRateEventArgs : EventArgs, IEquatable<SwapCurrencyRateEventArgs>
    {
        #region Properties

        internal double BuyRate { get; private set; }
        internal double SelltRate { get; private set; }

        /// <summary>
        /// Время 0-23 часов в секундах, для кот. дается котировка. По умолчанию = 0.
        /// </summary>
        internal int ITime { get; private set; }
        internal DateTime DTime { get; private set; }

        internal string Symbol { get; private set; }
        #endregion

        #region Constructor

        internal SwapCurrencyRateEventArgs()
        {
            this.BuyRate = 0;
            this.SelltRate = 0;
            this.ITime = 0;
            this.DTime = DateTime.Today;
            this.Symbol = string.Empty;
        }

        /// <summary>
        /// NaN rates become 0 because NaN never compares equal, which would make Equals fail even
        /// for identical data.
        /// </summary>
        internal SwapCurrencyRateEventArgs(double buyRate, double sellRate, int iTime, DateTime dTime, string symbol)
        {
            this.BuyRate = double.IsNaN(buyRate) ? 0 : buyRate;
            this.SelltRate = double.IsNaN(sellRate) ? 0 : sellRate;
            this.ITime = iTime;
            this.DTime = dTime;
            this.Symbol = symbol;
        }

        #endregion

        #region IEquatable Members

        public bool Equals(SwapCurrencyRateEventArgs other)
        {
            return ( this.Symbol == other.Symbol &&
                this.ITime == other.ITime &&
                this.BuyRate == other.BuyRate &&
                this.SelltRate == other.SelltRate );
        }

        #endregion
    }
}
