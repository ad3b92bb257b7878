/*
 * Declares a callback signature that takes connection settings, including a ConnectionType, and
 * returns a bool.
 */
using SelveRel.OneClickTrading.NET.Core.Settings;

namespace SelveRel.OneClickTrading.NET.WpfBlackSkin
{
    /// <summary>
    /// companyName is a plain string rather than the Companies enum, so callers pass text.
    /// </summary>
    public delegate bool ReconnectDelegate(string companyName, bool l2Required, bool isServerAllowed
        , bool isDemo, ConnectionType connectionType, string symbolPostfix, string symbolPlusPostfix);
}
