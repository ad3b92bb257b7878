/*
 * Carries a FIX connection's settings from the settings service as a data contract;
 * Octl2ServiceProxy.GetConnection receives it and converts it with ToClientFixConnectionSB.
 */
using System.Runtime.Serialization;

namespace OCTL2.BusinessObjects
{
    /// <summary>
    /// FIX connection settings as the settings service sends them.
    /// </summary>
    [DataContract]
    public class FixConnectionStringBuilderContainer
    {
        [DataMember]
        public string FixVersion { get; set; }
        /// <summary>
        /// Host and port of the trading platform, sent as two separate members.
        /// </summary>
        [DataMember]
        public string TradingPlatformAddress { get; set; }
        [DataMember]
        public int TradingPlatformPort { get; set; }
        [DataMember]
        public string SenderCompId { get; set; }
        [DataMember]
        public string TargetCompId { get; set; }

        /// <summary>
        /// Login credentials for the FIX session, sent as plain strings.
        /// </summary>
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public bool SecureConnection { get; set; }

        /// <summary>
        /// The log-related members set where FIX traffic is logged and how it is written.
        /// </summary>
        [DataMember]
        public string FixLogDirectory { get; set; }
        [DataMember]
        public bool DecodeLogFixMessages { get; set; }
        [DataMember]
        public string ProtocolVersion { get; set; }
        [DataMember]
        public string ExcludeMessagesFromLogs { get; set; }
    }
}
