/*
 * Computes margin level as equity over margin, expressed as a percentage.
 */
namespace SelveRel.OneClickTrading.NET.Core
{
    internal static class MarginCalc
    {
        #region Internal Methods

        internal static double CalcMarginLevel(double margin, double Equity)
        {
            double marginLevel = 0;

            // Zero margin returns 0; equity 1500 over margin 1000 gives 150.
            if (margin != 0)
            {
                marginLevel = (Equity / margin) * 100.0;
            }
            return marginLevel;
        }

        #endregion
    }
}
