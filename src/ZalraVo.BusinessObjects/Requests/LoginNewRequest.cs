/*
 * A manager-level request that creates a login tied to a trade account. Unlike the modify request,
 * its authentication type and rights are required values, not nullable ones.
 */
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class LoginNewRequest : ManagerRequest
    {
        /// <summary>
        /// Trade accountLogin.
        /// </summary>
        [DataMember]
        public int AccountLogin { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public AuthenticationType AuthType { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public LoginRights Rights { get; set; }

        /// <summary>
        /// Builds a request with every field set. The ManagerRequest base constructor has already
        /// set Level to Manager.
        /// </summary>
        public static LoginNewRequest Create(int accountLogin, string userName, AuthenticationType authType, string password, LoginRights rights)
        {
            return new LoginNewRequest { AccountLogin = accountLogin, UserName = userName, AuthType = authType, Password = password, Rights = rights };
        }
    }
}
