/*
 * Tells a client which bulk service address to reach and which session Guid to present, as one
 * serializable pair.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class BulkSessionInfo : IExtensibleDataObject
    {
        [DataMember]
        public string BulkServiceAddress;

        [DataMember]
        public Guid BulkSessionId;

        [NonSerialized]
        private ExtensionDataObject theData;

        /// <summary>
        /// Nothing is validated: a null address or Guid.Empty is stored as given.
        /// </summary>
        public BulkSessionInfo(string address, Guid sessionId)
        {
			this.BulkServiceAddress = address;
			this.BulkSessionId = sessionId;
        }

        public virtual ExtensionDataObject ExtensionData
        {
            get
            {
                return theData;
            }
            set
            {
                theData = value;
            }
        }
    }
}
