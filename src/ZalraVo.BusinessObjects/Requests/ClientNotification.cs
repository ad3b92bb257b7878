/*
 * Account-scoped report carrying a text message with severity and code, plus optional balance
 * figures and account info; the nullable balances let a notification go out without any balance
 * values.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class ClientNotification : AccountScopeReport
    {
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public NotificationSeverities Severity { get; set; }
        [DataMember]
        public NotificationCodes Code { get; set; }
        [DataMember]
        public decimal? BalanceFull { get; set; }
        [DataMember]
        public decimal? BalanceDeposit { get; set; }
        [DataMember]
        public string BalanceCurrency { get; set; }
        [DataMember]
        public AccountInfo Account { get; set; }
    }
}
