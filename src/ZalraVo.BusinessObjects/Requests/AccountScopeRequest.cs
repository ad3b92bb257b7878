/*
 * Adds to Request the serialized account id and optional manager id shared by account-level
 * requests.
 */
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects.Messaging;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public abstract class AccountScopeRequest : Request
    {
        [DataMember]
        public int AccountId { get; set; }

        [DataMember]
        public short? ManagerId { get; set; }
    }
}
