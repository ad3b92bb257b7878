/*
 * Immutable event data carrying a margin value and a margin level, both fixed at construction.
 */
using System;

namespace SelveRel.OneClickTrading.NET.Core
{
    internal class MarginInfoEventArgs : EventArgs
    {
        #region Constructors

        internal MarginInfoEventArgs(double margin, double mrgnLevel)
        {
            Margin = margin;
            MrgnLevel = mrgnLevel;
        }

        #endregion

        #region Properties

        internal double Margin { get; private set; }

        internal double MrgnLevel { get; private set; }

        #endregion
    }
}
