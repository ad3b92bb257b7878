/*
 * Request to change a manager's settings, addressed by ModifiredManagerId, together with an empty
 * report type for the reply. Blocked and Readonly are nullable here, unlike in ManagerNewRequest,
 * so a request can carry no value for them.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class ManagerModifyRequest : ManagerAccountRequest
    {
        [DataMember]
        public int ConfigVersion { get; set; }
        [DataMember]
        public short ModifiredManagerId { get; set; }
        [DataMember]
        public string ManagerPassword { get; set; }
        [DataMember]
        public string Group { get; set; }
        [DataMember]
        public string Comment { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public bool? Blocked { get; set; }
        [DataMember]
        public bool? Readonly { get; set; }
        /// <summary>
        /// InternalComment and AccountTag are data members but Create takes no argument for them,
        /// so they stay null unless set on the returned object.
        /// </summary>
        [DataMember]
        public string InternalComment { get; set; }
        [DataMember]
        public string AccountTag { get; set; }
        [DataMember]
        public string Mailbox { get; set; }
        [DataMember]
        public ManagerRights Rights { get; set; }

        /// <summary>
        /// Copies the eleven arguments one to one; ModifiredManagerId is a short, while
        /// ManagerNewRequest takes an int ManagerLogin.
        /// </summary>
        public static ManagerModifyRequest Create(int ConfigVersion, short ModifiredManagerId, string ManagerPassword, string Group, string Comment, string Name, string Email, bool? Blocked, bool? Readonly, string Mailbox, ManagerRights Rights)
        {
            ManagerModifyRequest request = new ManagerModifyRequest
            {
                ConfigVersion = ConfigVersion,
                ModifiredManagerId = ModifiredManagerId,
                ManagerPassword = ManagerPassword,
                Group = Group,
                Comment = Comment,
                Name = Name,
                Email = Email,
                Blocked = Blocked,
                Readonly = Readonly,
                Mailbox = Mailbox,
                Rights = Rights,
            };
            return request;
        }
    }

    [DataContract]
    public class ManagerModifyReport : ManagerAccountReport
    {
    }
}
