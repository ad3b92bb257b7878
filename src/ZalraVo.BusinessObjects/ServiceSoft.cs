/*
 * A serializable ServiceSoft record: its id, timestamp, version, service type, comment and active
 * flag. Unknown data members are kept through IExtensibleDataObject, so they survive a round trip.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class ServiceSoft : IExtensibleDataObject
    {
        [DataMember]
        public int Id;

        [DataMember]
        public DateTime Timestamp;

        [DataMember]
        public string Version;

        [DataMember]
        public string ServiceType;

        [DataMember]
        public string Comment;

        [DataMember]
        public bool IsActive;

        #region IExtensibleDataObject Members

        /// <summary>
        /// Excluded from serialization. The DataContract serializer uses the ExtensionData property
        /// to fill and read it.
        /// </summary>
        [NonSerialized]
        private ExtensionDataObject theData;

        public virtual ExtensionDataObject ExtensionData
        {
            get { return theData; }
            set { theData = value; }
        }

        #endregion
        
    }
}
