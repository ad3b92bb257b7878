/*
 * Asks about one order, identified by a 64-bit OrderId, within an account scope.
 */
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class OrderInfoRequest : AccountScopeRequest
    {
        [DataMember]
        public long OrderId { get; set; }
    }
}
