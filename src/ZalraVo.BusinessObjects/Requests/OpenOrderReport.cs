/*
 * Wraps one Order in an account-scoped report, serializable as a data contract.
 */
using System.Runtime.Serialization;
using ZalraVo.Common;
using ZalraVo.Common.Business;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class OpenOrderReport : AccountScopeReport
    {
        [DataMember]
        public Order Order { get; set; }
    }
}
