/*
 * Carries a transaction's id, session id, endpoint, state and last journal sequence id as a data
 * contract. It implements IExtensibleDataObject, so members that this contract does not know are
 * kept in ExtensionData when a message is read and written out again. Clone goes through the copy
 * constructor. That constructor copies the five data members but not the extension data, so a
 * clone loses any unknown members. ToString reports only Id, Endpoint and State.
 */
using System;
using System.Runtime.Serialization;
using ZalraVo.Common;

namespace ZalraVo.BusinessObjects.Messaging
{
    [DataContract]
    public class TransactionToken : IExtensibleDataObject
    {
        public TransactionToken() { }
        public TransactionToken(Guid id, string sessionId)
        {
            Id = id;
            SessionId = sessionId;
        }

        /// <summary>
        /// Copies member by member. A data member added to the class must also be added here, or
        /// Clone silently drops it.
        /// </summary>
        public TransactionToken(TransactionToken originaltoken)
        {
            Id = originaltoken.Id;
            Endpoint = originaltoken.Endpoint;
            State = originaltoken.State;
            SessionId = originaltoken.SessionId;
            LastJournalSeqId = originaltoken.LastJournalSeqId;
        }

        [NonSerialized]
        private System.Runtime.Serialization.ExtensionDataObject theData;
        virtual public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get { return theData; }
            set { theData = value; }
        }

        [DataMember]
        public Guid Id { get; set; }
        /// <summary>
        /// Journal seq Id of request
        /// </summary>
        [DataMember]
        public short LastJournalSeqId { get; set; }
        [DataMember]
        public string Endpoint { get; set; }
        [DataMember]
        public TransactionStates State { get; set; }
        [DataMember]
        public string SessionId { get; set; }

        public TransactionToken Clone()
        {
            return new TransactionToken(this);
        }

        /// <summary>
        /// SessionId and LastJournalSeqId are left out of this brief text form.
        /// </summary>
        public override string ToString()
        {
            BriefToStringBuilder bld = new BriefToStringBuilder();
            bld.Append("Id", Id);
            bld.Append("Endpoint", Endpoint);
            bld.Append("State", State);
            return bld.GetResult();
        }
    }
}
