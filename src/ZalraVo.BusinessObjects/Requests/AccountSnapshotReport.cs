/*
 * Serializes a bulk session description along with the manager range report fields.
 */
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class AccountSnapshotReport : ManagerRangeReport
    {
        [DataMember]
        public BulkSessionInfo BulkSession { get; set; }
    }
}
