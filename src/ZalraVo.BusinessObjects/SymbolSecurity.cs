/*
 * A named group of symbols with a short id, a name and a description. Clone copies those three
 * values into a new object but not ExtensionData.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class SymbolSecurity : IExtensibleDataObject
    {
        [NonSerialized]
        ExtensionDataObject theData;

        [DataMember]
        public short Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        public SymbolSecurity Clone()
        {
            return new SymbolSecurity()
            {
                Id = Id,
                Name = Name,
                Description = Description,
            };
        }

        public virtual ExtensionDataObject ExtensionData { get { return theData; } set { theData = value; } }
    }
}
