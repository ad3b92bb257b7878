/*
 * Serializable currency record holding a short id, a name and a description.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class CurrencyInfo : IExtensibleDataObject
    {
        [DataMember]
        public short Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }

        [NonSerialized]
        private ExtensionDataObject theData;

        /// <summary>
        /// Copies the three data members into a new instance. ExtensionData is not copied, so
        /// unknown members read into this object are absent from the copy.
        /// </summary>
        public CurrencyInfo Clone()
        {
            return new CurrencyInfo(){Id = this.Id, Name = this.Name, Description = this.Description};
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
