/*
 * An account-scoped report describing a trading session: its id, status, start, end, open and
 * close times, the platform timezone offset and a RequestId string of the same name as the one in
 * TradingSessionStatusRequest. Any DateTime left unset is serialized as DateTime.MinValue.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class TradingSessionStatusReport : AccountScopeReport
    {
        [DataMember]
        public string TradingSessionId { get; set; }
        [DataMember]
        public TradingSessionStatus Status { get; set; }
        [DataMember]
        public DateTime SessionStartTime { get; set; }
        [DataMember]
        public DateTime SessionEndTime { get; set; }
        [DataMember]
        public DateTime SessionOpenTime { get; set; }
        [DataMember]
        public DateTime SessionCloseTime { get; set; }
        [DataMember]
        public int PlatformTimezoneOffset { get; set; }
        [DataMember]
        public string RequestId { get; set; }
    }
}
