/*
 * An account-scoped request identified by a client request id. It supplies the journal header and
 * transaction type used when it is journaled.
 */
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class AccountInfoRequest : AccountScopeRequest
    {
        [DataMember]
        public string RequestClientId { get; set; }

        /// <summary>
        /// Labels RequestClientId as "ClReqId" in the brief text.
        /// </summary>
        public override string ToString()
        {
            var bld = new Common.BriefToStringBuilder(this);
            bld.Append("ClReqId", RequestClientId);
            return bld.GetResult();
        }

        public override string JournalTrHeader { get { return "Get Account Info"; } }
        public override JournalTransactionTypes JournalTrType { get { return JournalTransactionTypes.GetAccoutnInfo; } }
    }
}
