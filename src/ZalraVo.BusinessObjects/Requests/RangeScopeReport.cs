/*
 * Adds a serialized range id to the Report fields.
 */
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects.Messaging;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public abstract class RangeScopeReport : Report
    {
        [DataMember]
        public int RangeId { get; set; }
    }
}
