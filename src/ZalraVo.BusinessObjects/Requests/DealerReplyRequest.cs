/*
 * Account-scoped request that carries a single DealerResponse to the server.
 */
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class DealerReplyRequest : AccountScopeRequest
    {
        [DataMember]
        public DealerResponse Response { get; set; }
    }
}
