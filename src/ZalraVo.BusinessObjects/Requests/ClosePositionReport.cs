/*
 * Two account-scoped reports for closing positions: an acknowledgment echoing the client request
 * id and the position ids to close, and a result report carrying copies of the closed position and
 * its counter-position.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class ClosePositionAcknowledgment : AccountScopeReport
    {
        [DataMember]
        public string ClientRequestId { get; set; }
        [DataMember]
        public long[] PositionsToClose { get; set; }
    }

    /// <summary>
    /// Server's report on closing a position to Client
    /// </summary>
    [DataContract]
    public class ClosePositionReport : AccountScopeReport
    {
        [DataMember]
        public Order PositionCopy { get; set; }
        [DataMember]
        public Order ByPositionCopy { get; set; }
    }
}
