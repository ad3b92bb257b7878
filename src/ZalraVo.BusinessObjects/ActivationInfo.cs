using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    /// <summary>
    /// What the server reports with an order activation; no member of it is read here.
    /// </summary>
    [DataContract]
    public class ActivationInfo : IExtensibleDataObject
    {
        [NonSerialized]
        private ExtensionDataObject theData;

        public virtual ExtensionDataObject ExtensionData
        {
            get { return theData; }
            set { theData = value; }
        }
    }
}
