/*
 * One chunk of transaction journal entries. IsEndOfStream marks the final chunk of the stream.
 */
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects.Requests;
using System.Collections.Generic;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class TransactJournalReport : AccountSnapshotReport
    {
        [DataMember]
        public List<TransactJournalEntry> Entries { get; set; }

        [DataMember]
        public bool IsEndOfStream { get; set; }
    }
}
