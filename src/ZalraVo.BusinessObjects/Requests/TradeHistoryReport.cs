/*
 * Adds a list of TradeReport entries and an IsEndOfStream flag to AccountSnapshotReport. Reports
 * is never created here, so it is null until a producer assigns it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class TradeHistoryReport : AccountSnapshotReport
    {
        [DataMember]
        public List<TradeReport> Reports { get; set; }
        [DataMember]
        public bool IsEndOfStream { get; set; }
    }
}
