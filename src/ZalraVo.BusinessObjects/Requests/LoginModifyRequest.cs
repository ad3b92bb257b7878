/*
 * A manager-level request that changes a login. AuthType and Rights are nullable, so a request can
 * leave them out. The Create helper fills all four fields in one call.
 */
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class LoginModifyRequest : ManagerRequest
    {
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public AuthenticationType? AuthType { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public LoginRights? Rights { get; set; }

        /// <summary>
        /// Fills only the four login fields. Level stays Manager as set by the ManagerRequest
        /// constructor.
        /// </summary>
        public static LoginModifyRequest Create(string userName, AuthenticationType? authType, string password, LoginRights? rights)
        {
            return new LoginModifyRequest { UserName = userName, AuthType = authType, Password = password, Rights = rights };
        }
    }
}
