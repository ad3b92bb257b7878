/*
 * Holds separate demo and live connection settings.
 */
namespace SelveRel.OneClickTrading.NET.Core.Settings
{
    public class TradingType
    {
        public ConnectionSettingsExt Demo { get; set; }

        public ConnectionSettingsExt Live { get; set; }
    }
}
