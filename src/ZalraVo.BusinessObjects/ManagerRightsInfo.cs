/*
 * Holds a manager's id, mailbox, name and two rights values as a data contract that keeps unknown
 * serialized members through IExtensibleDataObject.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class ManagerRightsInfo : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members

        [NonSerialized]
        ExtensionDataObject theData;

        public virtual ExtensionDataObject ExtensionData
        {
            get
            {
                return theData;
            }
            set
            {
                theData = value;
            }
        }

        #endregion

        [DataMember]
        public short Id { get; set; }

        [DataMember]
        public string Mailbox { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Rights { get; set; }

        /// <summary>
        /// ManagerRights extended.
        /// </summary>
        [DataMember]
        public long RightsEx { get; set; }

        /// <summary>
        /// Copies the five data members into a new instance; ExtensionData is not carried over, so
        /// members unknown to this contract are dropped from the copy.
        /// </summary>
        public ManagerRightsInfo Clone()
        {
            return new ManagerRightsInfo() { Id = Id, Mailbox = Mailbox, Name = Name, Rights = Rights, RightsEx = RightsEx };
        }
    }
}
