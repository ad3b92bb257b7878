/*
 * Group settings carried over a data contract: an id, a name, three integer margin levels and the
 * list of per-security settings. Clone builds a new instance and clones each GroupSecurity into
 * it, so changes to the copy's list or to its items leave the original alone. ExtensionData is not
 * copied.
 */
using System.Collections.Generic;

namespace ZalraVo.BusinessObjects
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class GroupInfo : IExtensibleDataObject
    {
        /// <summary>
        /// Holds members the data contract serializer found in incoming data but has no property
        /// for, so they are written back out unchanged.
        /// </summary>
        [NonSerialized]
        private ExtensionDataObject theData;

        [DataMember]
        public short Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int MarginCallLevel { get; set; }

        [DataMember]
        public int StopOutLevel { get; set; }

        [DataMember]
        public int MarginLevelType { get; set; }

        [DataMember]
        public List<GroupSecurity> GroupSecurities { get; set; }

        public GroupInfo()
        {
            GroupSecurities = new List<GroupSecurity>();
        }

        /// <summary>
        /// GroupSecurities must not be null here, because the loop enumerates it.
        /// </summary>
        public GroupInfo Clone()
        {
            GroupInfo groupInfo = new GroupInfo();
            groupInfo.Id = this.Id;
            groupInfo.Name = this.Name;
            groupInfo.MarginCallLevel = this.MarginCallLevel;
            groupInfo.StopOutLevel = this.StopOutLevel;
            groupInfo.MarginLevelType = this.MarginLevelType;

            foreach (var item in this.GroupSecurities)
            {
                var groupSecurity = item.Clone();
                groupInfo.GroupSecurities.Add(groupSecurity);
            }

            return groupInfo;
        }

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
