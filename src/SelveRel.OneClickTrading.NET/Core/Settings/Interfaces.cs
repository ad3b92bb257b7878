using System.ComponentModel;

namespace SelveRel.OneClickTrading.NET.Core.Settings
{
    /// <summary>
    /// The Description attribute holds the display name, which can differ from the member name: SFT
    /// shows as "SelveRel".
    /// </summary>
    public enum Companies
    {
        [Description("None")]
        None,
        [Description("BTC")]
        BTC,
        [Description("BRILATRA")]
        BRILATRA,
        [Description("SelneRio")]
        SelneRio,
        [Description("SELLERO")]
        SELLERO,
        [Description("PIG")]
        PIG,
        /// <summary>
        /// Display text differs from the member name, so look up by Description, not ToString().
        /// </summary>
        [Description("SelveRel")]
        SFT,
        [Description("Zenleria")]
        Zenleria
    }

    public enum ConnectionType
    {
        None,
        ECN,
        STP,
        CRYPTO
    }
}
