/*
 * Server-wide settings tagged with a ConfigVersion, holding identity data, email and SMS
 * notification credentials, and FIX queue and quote tuning values. Most of the optional settings
 * are nullable. The Description attributes state that 0 disables a threshold and give the range
 * [0, 50] for FIXClientsPerThread, but this class checks none of these values, so whoever reads
 * the settings must apply them.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class ServerConfig : IExtensibleDataObject
    {
        [DataMember]
        public int ConfigVersion;
        [DataMember]
        public string Company;
        [DataMember]
        public string Name;
        [DataMember]
        public string Address;
        [DataMember]
        public string Version;
        [DataMember]
        public int? TimezoneOffset;
        /// <summary>
        /// EmailEnabled switches email notification, while the server, login, password, sender and
        /// recipient fields below carry its settings.
        /// </summary>
        [DataMember]
        public bool? EmailEnabled;
        [DataMember]
        public string EmailServer;
        [DataMember]
        public string EmailLogin;
        [DataMember]
        public string EmailPassword;
        [DataMember]
        public string EmailFrom;
        [DataMember]
        public string EmailTo;
        /// <summary>
        /// SmsEnabled plays the same role for SMS, and SmsToMobiles holds the recipient list as a
        /// single string.
        /// </summary>
        [DataMember]
        public bool? SmsEnabled;
        [DataMember]
        public string SmsApi;
        [DataMember]
        public string SmsLogin;
        [DataMember]
        public string SmsPassword;
        [DataMember]
        public string SmsToMobiles;
        [DataMember]
        [Description("Warning threshold for Feed FIX queue (0 - disabled)")]
        public int? FIXFeedQueueThreshold;

        [DataMember]
        [Description("Warning threshold for Trade FIX queue (0 - disabled)")]
        public int? FIXTradeQueueThreshold;
        
        [DataMember]
        [Description("Notification delay in seconds for FIX queue overflow (0 - disabled)")]
        public int? FIXQueueOverflowNotifyDelay;

        [DataMember]
        [Description("Count of FIX clients per one server thread [0, 50]")]
        public int? FIXClientsPerThread;

        [DataMember]
        [Description("Quotes frequency frame filter value (0 - disabled)")]
        public int? QuotesFreqFrameFilter;

        /// <summary>
        /// Holds members not known to this contract so a round trip through the
        /// DataContractSerializer keeps them. [NonSerialized] affects only formatters that
        /// serialize fields.
        /// </summary>
        [NonSerialized]
        ExtensionDataObject theData;
        public virtual ExtensionDataObject ExtensionData { get { return theData; } set { theData = value; } }
    }
}
