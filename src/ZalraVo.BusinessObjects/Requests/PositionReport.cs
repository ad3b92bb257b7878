/*
 * Account-scoped report listing PositionInfo entries. It carries a request id of the same name as
 * the field on PositionRequest, plus a creation timestamp.
 */
namespace ZalraVo.BusinessObjects.Requests
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using ZalraVo.Common.Business;
    using ZalraVo.Common;

    [DataContract]
    public class PositionReport : AccountScopeReport
    {
        /// <summary>
        /// Defaults Id to "0" and Timestamp to the current UTC time. Positions stays null until a
        /// caller sets it.
        /// </summary>
        public PositionReport()
        {
            Id = "0";
            Timestamp = DateTime.UtcNow;
        }

        [DataMember]
        public string PositionRequestId { get; set; }

        [DataMember]
        public DateTime Timestamp { get; set; }

        [DataMember]
        public String Id { get; set; }

        [DataMember]
        public List<PositionInfo> Positions { get; set; }
    }
}
