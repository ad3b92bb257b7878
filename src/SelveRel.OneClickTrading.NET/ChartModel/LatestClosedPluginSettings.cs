/*
 * Groups a symbol, account server, host window handle and plugin settings as plain settable
 * properties.
 */
using SelveRel.OneClickTrading.NET.Core.Settings;

namespace SelveRel.OneClickTrading.NET.ChartModel {
    internal class LatestClosedPluginSettings {
        internal string Symbol { get; set; }

        internal string AccountServer { get; set; }

        internal int HostHwnd { get; set; }

        internal PluginSettings PlgnSettings { get; set; }
    }
}
