/*
 * A serializable service type record with an id, a name and a comment. Unknown data members are
 * kept in ExtensionData, so they survive a round trip through the DataContract serializer.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class ServiceType : IExtensibleDataObject
    {
        [DataMember]
        public int Id;

        [DataMember]
        public string Name;

        [DataMember]
        public string Comment;

        #region IExtensibleDataObject Members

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
