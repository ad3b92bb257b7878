/*
 * An account-scoped report carrying an AccountInfo and the same client request id field that
 * AccountInfoRequest carries.
 */
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects;
namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class AccountInfoReport : AccountScopeReport
    {
        [DataMember]
        public AccountInfo Account { get; set; }

        [DataMember]
        public string RequestClientId { get; set; }
    }
}
