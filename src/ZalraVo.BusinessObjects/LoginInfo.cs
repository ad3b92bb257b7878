/*
 * Login data passed over a data contract: an account login, user name, authentication type,
 * password and rights. All of these are public fields, and each one is a data member.
 * ExtensionData keeps unknown incoming members for reserialization.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class LoginInfo : IExtensibleDataObject
    {
        [DataMember]
        public int AccountLogin;

        [DataMember]
        public string UserName;

        [DataMember]
        public AuthenticationType AuthType;

        [DataMember]
        public string Password;

        [DataMember]
        public LoginRights Rights;

        [NonSerialized]
        private ExtensionDataObject theData;

        public virtual ExtensionDataObject ExtensionData
        {
            get
            {
                return this.theData;
            }
            set
            {
                this.theData = value;
            }
        }
    }
}
