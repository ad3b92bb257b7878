/*
 * Request to create a manager from a login, password, group, contact fields, two flags, mailbox
 * and rights, with a report that returns the resulting ManagerInfo. Create takes eleven arguments
 * and copies each into the member of the same name.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class ManagerNewRequest : ManagerAccountRequest
    {
        [DataMember]
        public int ConfigVersion { get; set; }
        [DataMember]
        public int ManagerLogin { get; set; }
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
        /// <summary>
        /// Blocked and Readonly are plain bools, so a new manager always gets an explicit value for
        /// both; they default to false when not set.
        /// </summary>
        [DataMember]
        public bool Blocked { get; set; }
        [DataMember]
        public bool Readonly { get; set; }
        [DataMember]
        public string Mailbox { get; set; }
        [DataMember]
        public ManagerRights Rights { get; set; }

        public static ManagerNewRequest Create(int ConfigVersion, int ManagerLogin, string ManagerPassword, string Group, string Comment, string Name, string Email, bool Blocked, bool Readonly, string Mailbox, ManagerRights Rights)
        {
            ManagerNewRequest request = new ManagerNewRequest()
            {
                ConfigVersion = ConfigVersion,
                ManagerLogin = ManagerLogin,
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
    public class ManagerNewReport : ManagerAccountReport
    {
        /// <summary>
        /// ManagerInfo for the manager in the reply; the report has no other member of its own.
        /// </summary>
        [DataMember]
        public ManagerInfo Manager { get; set; }
    }
}
