/*
 * An account-scoped request for the trading session status that carries a RequestId and a
 * LoginFlag. It has a fixed journal header and type, and ToString gives a short form for logs.
 */
using System.Linq;
using System.Runtime.Serialization;
using ZalraVo.Common;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class TradingSessionStatusRequest : AccountScopeRequest
    {
        [DataMember]
        public string RequestId { get; set; }
        [DataMember]
        public bool LoginFlag { get; set; }

        public override string JournalTrHeader
        {
            get { return "Session Status Request"; }
        }

        public override JournalTransactionTypes JournalTrType
        {
            get { return JournalTransactionTypes.GetSessionStatus; }
        }

        public override string ToString()
        {
            // The builder labels RequestId as "ClReqId", so log text shows a different name from
            // the property.
            BriefToStringBuilder builder = new BriefToStringBuilder(this);
            builder.Append("ClReqId", RequestId);
            builder.Append("LoginFlag", LoginFlag);
            return builder.GetResult();
        }
    }
}
