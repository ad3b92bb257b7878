/*
 * A data-contract record for one manager: numeric id and login, IP address, name, group, mailbox
 * and a ManagerRights object. It implements IExtensibleDataObject so that members the
 * DataContractSerializer does not recognise are kept in ExtensionData and written back out on
 * serialization.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class ManagerInfo : IExtensibleDataObject
    {
        [DataMember]
        public short ManagerId;
        [DataMember]
        public int ManagerLogin;
        [DataMember]
        public string IPAddress;
        [DataMember]
        public string Name;
        [DataMember]
        public string Group;
        [DataMember]
        public string Mailbox;
        [DataMember]
        public ManagerRights Rights = new ManagerRights();

        [NonSerialized]
        ExtensionDataObject theData;

        /// <summary>
        /// Strings and numbers are assigned as they are, Rights goes through ManagerRights.Clone,
        /// and ExtensionData is not set on the copy.
        /// </summary>
        public ManagerInfo Clone()
        {
            return new ManagerInfo()
            {
                ManagerId = ManagerId,
                ManagerLogin  = ManagerLogin,
                Group         = Group,
                IPAddress     = IPAddress,
                Mailbox       = Mailbox,
                Name          = Name,
                Rights        = Rights.Clone(),
            };
        }

        public virtual ExtensionDataObject ExtensionData { get { return theData; } set { theData = value; } }
    }
}
