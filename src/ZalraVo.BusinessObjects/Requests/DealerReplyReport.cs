/*
 * Account-scoped report that carries a copy of an Order as its payload.
 */
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class DealerReplyReport : AccountScopeReport
    {
        [DataMember]
        public Order OrderCopy { get; set; }
    }
}
