/*
 * One journal line sent over a data contract: text, timestamp and severity, plus optional links to
 * an account, a transaction, a manager, a module type, an order and a sequence number. The
 * nullable members stay null when the entry has no such link. ExtensionData keeps unknown incoming
 * members for reserialization.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class JournalEntry : IExtensibleDataObject
    {
        [NonSerialized]
        private ExtensionDataObject theData;

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public DateTime Timestamp { get; set; }

        [DataMember]
        public int? AccountId { get; set; }

        [DataMember]
        public JournalEntrySeverities Severity { get; set; }

        /// <summary>
        /// A Guid, the same type as TransactJournalEntry.TransactionId.
        /// </summary>
        [DataMember]
        public Guid? TransactionId { get; set; }

        [DataMember]
        public int? ManagerId { get; set; }

        [DataMember]
        public ModuleTypes? ModuleType { get; set; }

        [DataMember]
        public string ModuleName { get; set; }

        [DataMember]
        public long? OrderId { get; set; }

        [DataMember]
        public short? TrSeqId { get; set; }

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
