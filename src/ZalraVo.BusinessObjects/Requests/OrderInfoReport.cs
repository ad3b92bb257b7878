/*
 * Wraps one Order in an account-scoped report, shaped like OpenOrderReport.
 */
using System.Runtime.Serialization;
using ZalraVo.Common;
using ZalraVo.Common.Business;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class OrderInfoReport : AccountScopeReport
    {
        [DataMember]
        public Order Order { get; set; }
    }
}
