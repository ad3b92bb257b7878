/*
 * Settable bag of FIX session parameters: endpoint, session identifiers, credentials, a security
 * flag and logging options. It holds no logic; Configuration copies and compares its properties.
 */
namespace SelveRel.OneClickTrading.NET.Core.Settings
{
    public class ClientFixConnectionStringBuilder
    {
        #region Properties

        public string FixVersion { get; set; }
        public string TradingPlatformAddress { get; set; }
        public int TradingPlatformPort { get; set; }
        public string SenderCompId { get; set; }
        public string TargetCompId { get; set; }

        public string Username { get; set; }
        public string Password { get; set; }

        public bool SecureConnection { get; set; }

        public string FixLogDirectory { get; set; }
        public bool DecodeLogFixMessages { get; set; }
        public string ProtocolVersion { get; set; }
        public string ExcludeMessagesFromLogs { get; set; }

        #endregion
    }
}
