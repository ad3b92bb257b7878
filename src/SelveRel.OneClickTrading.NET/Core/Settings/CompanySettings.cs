/*
 * Holds per-company connection data and small enum helpers. A CompanySettings groups ECN, STP and
 * crypto TradingType entries, each with optional Demo and Live settings, and GetAllConnections
 * flattens them into a dictionary keyed by company name, connection type and demo flag, which
 * Configuration merges across companies.
 */
using System.Collections.Generic;

namespace SelveRel.OneClickTrading.NET.Core.Settings
{
    public static class ProductCompanies
    {
        #region Candidates for removal
        public static string[] Names = { "BTC", "BRILATRA", "SelneRio", "SYREVAN", "Zenleria" };
        public static string Default = "SYREVAN";
        #endregion

    }

    public static class EnumHelper
    {
        #region Methods

        /// <summary>
        /// Returns the first attribute of type T on the enum member named by the value, or null;
        /// the value must match a named member, since otherwise the member array is empty and
        /// indexing it throws.
        /// </summary>
        public static T GetAttributeOfType<T>(this System.Enum enumVal) where T : System.Attribute
        {
            var type = enumVal.GetType();
            var memInfo = type.GetMember(enumVal.ToString());
            var attributes = memInfo[0].GetCustomAttributes(typeof(T), false);
            return (attributes.Length > 0) ? (T)attributes[0] : null;
        }

        /// <summary>
        /// Every Companies value except None, in the order Enum.GetValues returns them.
        /// </summary>
        public static Companies[] GetAllCompanies()
        {
            var companies = new List<Companies>((Companies[])System.Enum.GetValues(typeof(Companies)));
            companies.Remove(Companies.None);
            return companies.ToArray();
        }

        #endregion
    }

    public class CompanySettings
    {
        #region Properties

        public string Name { get; set; }

        public TradingType Ecn { get; set; }
        public TradingType Stp { get; set; }
        public TradingType Crypto { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds an entry only when the TradingType slot exists and its Demo or Live settings carry
        /// a non-null Connection, so at most six entries come back, each key unique within one
        /// company.
        /// </summary>
        public Dictionary<System.Tuple<string, ConnectionType, bool>, ConnectionSettingsExt> GetAllConnections()
        {
            var cnxDict = new Dictionary<System.Tuple<string, ConnectionType, bool>, ConnectionSettingsExt>();

            var tradingTypes = GetAllTradingTypes();

            foreach (var item in tradingTypes)
            {
                if (item.Value != null)
                {
                    if (item.Value.Demo != null && item.Value.Demo.Connection != null)
                    {
                        cnxDict.Add(new System.Tuple<string, ConnectionType, bool>(Name, item.Key, true /*IsDemo*/), item.Value.Demo);
                    }
                    
                    if (item.Value.Live != null && item.Value.Live.Connection != null)
                    {
                        cnxDict.Add(new System.Tuple<string, ConnectionType, bool>(Name, item.Key, false /*IsDemo*/), item.Value.Live);
                    }
                }
            }

            return cnxDict;
        }

        #endregion

        #region Implementation

        private System.Collections.Generic.Dictionary<ConnectionType, TradingType> GetAllTradingTypes()
        {
            var dict = new System.Collections.Generic.Dictionary<ConnectionType, TradingType>
            {
                { ConnectionType.ECN, Ecn }, 
                { ConnectionType.STP, Stp },
                { ConnectionType.CRYPTO, Crypto }
            };

            return dict;
        }

        #endregion
    }
}
