/*
 * Range-scoped report that adds bulk session information to the fields of its manager range base.
 */
namespace ZalraVo.BusinessObjects.Requests
{
    using System.Runtime.Serialization;
    using ZalraVo.Common.Business;
    using ZalraVo.Common;

    [DataContract]
    public class OrdersSnapshotReport : ManagerRangeReport
    {
        [DataMember]
        public BulkSessionInfo BulkSession { get; set; }
    }
}
