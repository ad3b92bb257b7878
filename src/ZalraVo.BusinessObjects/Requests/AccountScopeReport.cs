/*
 * An abstract base for reports tied to one account, carrying both an AccountId and an
 * AccountLogin.
 */
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public abstract class AccountScopeReport : Report
    {
        [DataMember]
        public int AccountId { get; set; }
        [DataMember]
        public int AccountLogin { get; set; }
    }
}
