/*
 * Account-scoped request to list positions. It is journaled as ListPositions under the fixed
 * header "List Positions", and its only field of its own is a client request id.
 */
namespace ZalraVo.BusinessObjects.Requests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using ZalraVo.Common.Business;
    using ZalraVo.Common;

    [DataContract]
    public class PositionRequest : AccountScopeRequest
    {
        [DataMember]
        public string PositionRequestId { get; set; }

        public override string JournalTrHeader => "List Positions";

        public override JournalTransactionTypes JournalTrType => JournalTransactionTypes.ListPositions;

        /// <summary>
        /// Uses Append rather than AppendNotNull, and includes PositionRequestId as ClReqId.
        /// </summary>
        public override string ToString()
        {
            return new BriefToStringBuilder(this)
                .Append("ClReqId", PositionRequestId)
                .GetResult();
        }
    }
}
