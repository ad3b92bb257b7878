/*
 * Range-scoped request that maps order ids to object versions. The dictionary stays null until a
 * caller sets it.
 */
namespace ZalraVo.BusinessObjects.Requests
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using ZalraVo.Common.Business;
    using ZalraVo.Common;

    [DataContract]
    public class OrdersSnapshotRequest : ManagerRangeRequest
    {
        [DataMember]
        public Dictionary<long, BulkObjectVersion> OrdersVersions { get; set; }
    }
}
