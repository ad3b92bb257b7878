/*
 * Streaming parameters for a request: an optional buffer size, an optional position id and a
 * direction.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class StreamingInfo: IExtensibleDataObject
    {
        [NonSerialized]
        ExtensionDataObject theData;

        [DataMember]
        public int? BufSize { get; set; }
        [DataMember]
        public long? PosId { get; set; }
        [DataMember]
        public StreamingDirections Direction { get; set; }

        public virtual ExtensionDataObject ExtensionData { get { return theData; } set { theData = value; } }
    }
}
