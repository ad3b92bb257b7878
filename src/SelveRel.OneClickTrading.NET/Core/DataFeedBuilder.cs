/*
 * Keeps one shared DataFeedEnvironment in a static field and forwards reconnect, subscribe,
 * depth-change and unsubscribe requests to it. Create has to run first, because every other method
 * does nothing while the field is still null. Each forwarding method checks its flags first and
 * returns early when level-2 data is not required or the connection type is None; Reconnect
 * returns false in that case. Reconnect and SubscribeOnSymbol also require isServerAllowed before
 * anything is forwarded.
 */
using System;
using SelveRel.Extended;
using SelveRel.OneClickTrading.NET.Core.Connector;
using SelveRel.OneClickTrading.NET.Core.Settings;

namespace SelveRel.OneClickTrading.NET.Core
{
    internal static class DataFeedBuilder
    {               
        /// <summary>
        /// Null until Create manages to construct it; every method below reads this one instance.
        /// </summary>
        internal static DataFeedEnvironment _dfe;

        static DataFeedBuilder()
        {
        }

        /// <summary>
        /// The environment is built only on the first call, but Init runs on every call, so calling
        /// Create again re-initialises the same instance. Any exception from construction or Init
        /// is caught and dropped, and the caller gets no sign of the failure.
        /// </summary>
        internal static void Create(Parameters parameters, SelveRel.OneClickTrading.NET.Core.OneClickTraderBase tradingProps)
        {
            try
            {
                if (_dfe == null)
                {
                    _dfe = new DataFeedEnvironment();
                }
                _dfe.Init(parameters, tradingProps);
            }
            catch (Exception)
            {
            }
        }

        public static string Version
        {
            get
            {
                return SelveRel.Extended.Library.Version;
            }
        }

        internal static bool Reconnect(string companyName, bool l2Required, bool isServerAllowed,
                            bool isDemo, ConnectionType connectionType, string symbolPostfix, string symbolPlusPostfix)
        {
            if ((!l2Required) || (!isServerAllowed) || (connectionType == ConnectionType.None))
                return false;

            if (_dfe != null)
            {
                // Connection settings are chosen by company, connection type and demo flag, then
                // converted into the form the environment's Reconnect takes.
                var fixConnectionBuiler =
                    ConfigurationLoader.GetConnectionFromSettingsOrFromService(companyName, connectionType, isDemo);
                // The postfixed symbol is stored on the environment before Reconnect is called, so
                // it stays set even if Reconnect returns false.
                _dfe.MetaSymbolPlusPostfix = symbolPlusPostfix;
                return _dfe.Reconnect(FdkConverter.ToFdkFixConnectionSB(fixConnectionBuiler), symbolPostfix);
            }

            return false;
        }

        internal static void SubscribeOnSymbol(bool l2Required, string symbol, int depth, bool isDemo,
                                    bool isServerAllowed, ConnectionType connectionType)
        {
            if ((!l2Required) || (!isServerAllowed) || (connectionType == ConnectionType.None))
                return;

            if (_dfe != null)
            {
                _dfe.SubscribeOnSymbol(symbol, depth); 
            }
        }

        internal static void ChangeSubscriptionDepth(bool l2Required, string symbol, int oldDepth, int newDepth, bool isDemo,
                                            ConnectionType connectionType)
        {
            // Unlike SubscribeOnSymbol, this check ignores server permission; UnSubscribeOnSymbol
            // behaves the same way.
            if ((!l2Required) || (connectionType == ConnectionType.None))
                return;
            if (_dfe != null)
            {
                _dfe.ChangeSubscriptionDepth(symbol, oldDepth, newDepth);
            }
        }

        internal static void UnSubscribeOnSymbol(bool l2Required, string symbol, int depth, bool isDemo,
                            ConnectionType connectionType)
        {
            if ((!l2Required) || (connectionType == ConnectionType.None))
                return;

            if (_dfe != null)
            {
                _dfe.UnSubscribeOnSymbol(symbol, depth);
            }
        }
    }
}
