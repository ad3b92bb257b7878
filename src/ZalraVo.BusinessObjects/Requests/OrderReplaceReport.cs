/*
 * Account-scoped report that adds one Order, in OrderCopy, to the fields of its base report.
 */
namespace ZalraVo.BusinessObjects.Requests
{
    using System.Runtime.Serialization;
    using ZalraVo.Common.Business;
    using ZalraVo.Common;

    [DataContract]
    public class OrderReplaceReport : AccountScopeReport
    {
        [DataMember]
        public Order OrderCopy { get; set; }
    }
}
