/*
 * Holds one broker connection: the FIX connection builder plus the symbol postfix, the market
 * depths and a flag telling whether the user edited it. ConfigurationLoader uses that flag to
 * choose between replacing and merging the connection when the service sends newer settings.
 */
using OCTL2.BusinessObjects;
using SelveRel.OneClickTrading.NET.Core.Settings;
using System;
using System.Xml.Serialization;

namespace SelveRel.OneClickTrading.NET.Core.Settings
{
    /// <summary>
    /// Contains settings for connecting to the trading server.
    /// </summary>
    public class ConnectionSettingsExt : ICloneable
    {
        #region Fields

        public ClientFixConnectionStringBuilder Connection;
        private Nullable<bool> _isModifiedByUser;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets symbol postfix.
        /// </summary>
        public string SymbolPostfix { get; set; }
        public int MaxMarketDepth { get; set; }
        public int MarketDepth { get; set; }
        /// <summary>
        /// Reading never yields null: an unset or null value reads back as false.
        /// </summary>
        public Nullable<bool> IsModifiedByUser
        {
            get
            {
                return _isModifiedByUser ?? false;
            }
            set
            {
                _isModifiedByUser = value;
            }
        }

        #endregion

        #region Methods
        
        public object Clone()
        {
            var newCopy = new ConnectionSettingsExt()
            {
                Connection = Configuration.CloneFixConnection(this.Connection),
                SymbolPostfix = this.SymbolPostfix,
                MaxMarketDepth = this.MaxMarketDepth,
                MarketDepth = this.MarketDepth,
                IsModifiedByUser = this.IsModifiedByUser,
            };
            return newCopy;
        }

        /// <summary>
        /// Keeps the existing connection when there is one and takes only ExcludeMessagesFromLogs
        /// and ProtocolVersion from input. Without a connection, it uses a cloned copy of input's
        /// connection. MaxMarketDepth is always taken from input, while SymbolPostfix and
        /// MarketDepth stay as they are.
        /// </summary>
        public void Merge(ConnectionSettingsExt input)
        {
            if (this.Connection == null)
            {
                this.Connection = ((ConnectionSettingsExt)input.Clone()).Connection;
            }
            else
            {
                this.Connection.ExcludeMessagesFromLogs = input.Connection.ExcludeMessagesFromLogs;
                this.Connection.ProtocolVersion = input.Connection.ProtocolVersion;
            }

            this.MaxMarketDepth = input.MaxMarketDepth;
        }

        /// <summary>
        /// Writes into an existing object; the ref lets CopyFixConnection fill or replace the
        /// target's Connection field.
        /// </summary>
        internal void CopyTo(ref ConnectionSettingsExt _cnx)
        {
            Configuration.CopyFixConnection(this.Connection, ref _cnx.Connection);
            _cnx.SymbolPostfix = this.SymbolPostfix;
            _cnx.MaxMarketDepth = this.MaxMarketDepth;
            _cnx.MarketDepth = this.MarketDepth;
            _cnx.IsModifiedByUser = this.IsModifiedByUser;
        }
        #endregion
    }
}
