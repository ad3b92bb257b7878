/*
 * One journal transaction sent over a data contract: its Guid, type, state, header, start time,
 * optional end time, optional account and an IP address string. The state can be mapped to a color
 * name through JournalTransactionStates2ColorConverter. ExtensionData keeps unknown incoming
 * members.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class TransactJournalEntry : IExtensibleDataObject
    {
        [NonSerialized]
        private ExtensionDataObject theData;

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public int? AccountId { get; set; }

        [DataMember]
        public string Header { get; set; }

        [DataMember]
        public Guid TransactionId { get; set; }

        [DataMember]
        public JournalTransactionTypes TransactionType { get; set; }

        [DataMember]
        public JournalTransactionStates TransactionState { get; set; }

        [DataMember]
        public DateTime Started { get; set; }

        [DataMember]
        public DateTime? Ended { get; set; }

        [DataMember]
        public string IpAddress { get; set; }

        public virtual ExtensionDataObject ExtensionData
        {
            get
            {
                return this.theData;
            }
            set
            {
                this.theData = value;
            }
        }
    }
}
