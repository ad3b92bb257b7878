using System;
using System.ComponentModel;
using SelveRel.OneClickTrading.NET.Core.OCTL2Service;
using SelveRel.OneClickTrading.NET.Core.Settings;

namespace SelveRel.OneClickTrading.NET.Core
{
    /// <summary>
    /// The symbol, company and connection values that the panel trader and the level 2 service
    /// share, worked out once from the start-up parameters, the configuration and the settings
    /// service.
    /// </summary>
    internal class OneClickTraderBase
    {
        private string _symbolPostfix = string.Empty;

        internal OneClickTraderBase(Parameters parameters)
        {
            FullSymbolName = parameters.Symbol;
            Symbol = FdkConverter.GetCutSymbolNameByMetaSymbolName(parameters.Symbol, parameters.MarginCalcMode);
            IsDemo = parameters.IsDemo;

            MetaCompany = GetCompany(parameters.AccountCompany);
            if (MetaCompany == Companies.None)
            {
                MetaCompany = GetCompany(parameters.TerminalCompany);
            }

            ConnType = GetConnectionType(parameters);
            SymbolPostfix = ConfigurationLoader.Instance.GetSymbolPostfix(MetaCompany.ToString(), ConnType, IsDemo);
        }

        internal bool IsServerAllowed { get; set; }

        /// <summary>
        /// The terminal's symbol cut to its instrument, e.g. "EURUSD" for "EURUSDm".
        /// </summary>
        internal string Symbol { get; private set; }

        /// <summary>
        /// The terminal's symbol as given, which orders are sent with.
        /// </summary>
        internal string FullSymbolName { get; private set; }

        /// <summary>
        /// The broker's postfix of the feed's symbol names; null is kept as empty.
        /// </summary>
        internal string SymbolPostfix
        {
            get { return _symbolPostfix; }
            set { _symbolPostfix = value ?? string.Empty; }
        }

        internal string SymbolPlusPostfix
        {
            get { return Symbol + SymbolPostfix; }
        }

        /// <summary>
        /// Depth of market comes from the broker's feed, so it is needed only for a known company
        /// with a known kind of account.
        /// </summary>
        internal bool L2Required
        {
            get { return MetaCompany != Companies.None && ConnType != ConnectionType.None; }
        }

        internal bool IsDemo { get; private set; }

        internal ConnectionType ConnType { get; private set; }

        internal Companies MetaCompany { get; private set; }

        /// <summary>
        /// The company whose display name (Description) the text contains, ignoring case; None when
        /// there is none.
        /// </summary>
        private static Companies GetCompany(string companyText)
        {
            if (!String.IsNullOrEmpty(companyText))
            {
                foreach (Companies company in EnumHelper.GetAllCompanies())
                {
                    string name = company.GetAttributeOfType<DescriptionAttribute>().Description;
                    if (companyText.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return company;
                    }
                }
            }
            return Companies.None;
        }

        /// <summary>
        /// A crypto account is CRYPTO; otherwise the settings service tells ECN from STP by the
        /// account. An unknown answer or a failing service gives None.
        /// </summary>
        private ConnectionType GetConnectionType(Parameters parameters)
        {
            if (parameters.IsCrypto)
            {
                return ConnectionType.CRYPTO;
            }

            if (MetaCompany == Companies.None)
            {
                return ConnectionType.None;
            }

            try
            {
                long accountType = Octl2ServiceProxy.GetAccountType((int)MetaCompany, parameters.AccountNumber, parameters.AccountServer, parameters.IsDemo);
                if (Enum.IsDefined(typeof(ConnectionType), (int)accountType))
                {
                    return (ConnectionType)accountType;
                }
            }
            catch (Exception)
            {
            }
            return ConnectionType.None;
        }
    }
}
