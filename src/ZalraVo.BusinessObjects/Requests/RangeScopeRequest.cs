/*
 * RangeScopeRequest is an abstract request scoped to a range id with an optional manager id.
 * ManagerRangeRequest sets Level to Manager on construction.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public abstract class RangeScopeRequest : Request
    {
        [DataMember]
        public Int32 RangeId { get; set; }
        [DataMember]
        public Int16? ManagerId { get; set; }
    }

    [DataContract]
    public class ManagerRangeRequest : RangeScopeRequest
    {
        public ManagerRangeRequest()
        {
            Level = Messaging.TradeMessageLevels.Manager;
        }
    }
}
