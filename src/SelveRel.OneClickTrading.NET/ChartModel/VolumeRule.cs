using System.Globalization;

namespace SelveRel.OneClickTrading.NET.ChartModel
{
    /// <summary>
    /// Reads the volume the user types. Kept apart from the WPF classes so the model can use it
    /// where WPF is not available.
    /// </summary>
    internal static class VolumeRule
    {
        /// <summary>
        /// Accepts '.' or ',' as the decimal separator, e.g. "0,5" gives 0.5. Text that is no
        /// positive number gives 0, which blocks orders. The normalized text is the value in
        /// invariant form.
        /// </summary>
        internal static bool GetDecimalByStryng(string text, out decimal value, out string normalizedText)
        {
            bool isNumber = decimal.TryParse((text ?? string.Empty).Trim().Replace(',', '.'), NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture, out value);

            normalizedText = value.ToString(CultureInfo.InvariantCulture);
            return isNumber;
        }
    }
}
