/*
 * Pairs a bulk object's id with a version number for data-contract transfer. Both fields are
 * public and stay writable after construction.
 */
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class BulkObjectVersion : IExtensibleDataObject
    {
        [DataMember]
        public long Id;

        [DataMember]
        public int Version;

        public BulkObjectVersion(long id, int version)
        {
            this.Id = id;
            this.Version = version;
        }

        [System.NonSerialized]
        private ExtensionDataObject theData;

        /// <summary>
        /// Keeps unknown members through a read and a re-write.
        /// </summary>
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
