using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    /// <summary>
    /// Configuration of one symbol; GroupSymbolInfo adds a group's trade limits.
    /// </summary>
    [DataContract]
    public class SymbolInfo : IExtensibleDataObject
    {
        [NonSerialized]
        private ExtensionDataObject theData;

        [DataMember]
        public string Symbol { get; set; }

        /// <summary>
        /// A shallow copy of the same runtime type, so a GroupSymbolInfo stays one.
        /// </summary>
        public SymbolInfo Clone()
        {
            return (SymbolInfo)MemberwiseClone();
        }

        public virtual ExtensionDataObject ExtensionData
        {
            get { return theData; }
            set { theData = value; }
        }
    }
}
