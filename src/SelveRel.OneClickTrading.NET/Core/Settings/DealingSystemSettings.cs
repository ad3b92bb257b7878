using System;

namespace SelveRel.OneClickTrading.NET.Core.Settings
{
    using SelveRel.Extended;

    /// <summary>
    /// Contains settings for connecting to DealingSystem(server side of OCT).
    /// </summary>
    public class DealingSystemSettings
    {
        #region Properties

        /// <summary>
        /// Gets or sets connection param for demo account.
        /// </summary>
        public FixConnectionStringBuilder ConnectionDemo { get; set; }
        /// <summary>
        /// Gets or sets connection param for live account.
        /// </summary>
        public FixConnectionStringBuilder ConnectionLive { get; set; }
        /// <summary>
        /// Gets or sets symbol postfix.
        /// </summary>
        public string SymbolPostfix { get; set; }

        #endregion

        #region Constructor
        public DealingSystemSettings()
        {
            this.SymbolPostfix = String.Empty;
        }

        #endregion

        /// <summary>
        /// Fills only connections that are null, and shares the default's builder instances instead
        /// of copying them. defaultSet must not be null.
        /// </summary>
        public void InitConnectionSettingsByDefaultIfNull(DealingSystemSettings defaultSet)
        {
            if (this.ConnectionDemo == null && defaultSet.ConnectionDemo != null)
            {
                this.ConnectionDemo = defaultSet.ConnectionDemo;
            }
            if (this.ConnectionLive == null && defaultSet.ConnectionLive != null)
            {
                this.ConnectionLive = defaultSet.ConnectionLive;
            }
        }
    }
}
