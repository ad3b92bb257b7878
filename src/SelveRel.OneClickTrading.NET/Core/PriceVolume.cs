/*
 * Pairs a price with a volume as two settable doubles.
 */
namespace SelveRel.OneClickTrading.NET.Core
{
    internal class PriceVolume
    {
        #region Internal properties

        internal double Price { get; set; }

        internal double Volume { get; set; }

        #endregion
    }
}
