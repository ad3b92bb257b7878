/*
 * A manager-level request that uploads a new ServiceSoft entry. It carries the entry's metadata
 * and its binary content in Stream.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class ServiceSoftNewRequest : ManagerRequest
    {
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

        [DataMember]
        public byte[] Stream;
    }
}
