/*
 * Data-contract report that carries a copy of an Order as its payload.
 */
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class ActivateOrderReport : ManagerAccountReport
    {
        [DataMember]
        public Order OrderCopy { get; set; }
    }
}
