/*
 * Defines the group and security permission records that ManagerRights looks up, plus two info
 * records holding a Guid id, a manager id, a name string and an integer mask. Create decodes a
 * mask bit by bit into flags and always sets the see flag, and RightsToInt packs the flags back
 * into the same bit positions. GetFullAccessRights returns the mask with every such bit set. Clone
 * copies every data member into a new instance, and ExtensionData keeps unknown members across
 * data-contract round trips.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace ZalraVo.BusinessObjects
{
    /// <summary>
    /// ManagerRights checks these flags in chains: SeeGroup first, then SeeAccounts, then
    /// SeeOrders, then the specific action flag.
    /// </summary>
    [DataContract]
    public class ManagerRightsGroup : IExtensibleDataObject
    {
        [Description("Group's ID")]
        [DataMember] public short GroupId { get; set; }
        [DataMember][Description("Group's Name")] public string GroupName { get; set; }
        [DataMember][Description("Allow manager's access to this group")] public bool SeeGroup { get; set; }
        [DataMember][Description("Allow modify this group")] public bool ModifyGroup { get; set; }
        [DataMember][Description("Allow manager's access to Group's Accounts")] public bool SeeAccounts { get; set; }
        [DataMember][Description("Allow manager to modify Group's Accounts")] public bool ModifyAccounts { get; set; }
        [DataMember][Description("Allow manager to create new Group's Account")] public bool CreateAccounts { get; set; }
        [DataMember][Description("Allow manager to deposit Group's Accounts")] public bool BalanceAccounts { get; set; }
        [DataMember][Description("Allow manager to Credit Group's Accounts")] public bool CreditAccounts { get; set; }
        [DataMember][Description("Allow manager to access Orders of Group's Accounts")] public bool SeeOrders { get; set; }
        [DataMember][Description("Allow manager to modify Orders of Group's Accounts")] public bool ModifyOrders { get; set; }
        [DataMember][Description("Allow manager to create Orders for Group's Accounts")] public bool CreateOrders { get; set; }
        [DataMember][Description("Allow manager's access to Trade History of Group's Accounts")] public bool SeeTradeHistory { get; set; }

        /// <summary>
        /// 1023 is bits 0 to 9 all set, one bit for each flag Create reads.
        /// </summary>
        public static int GetFullAccessRights()
        {
            return 1023;
        }

        /// <summary>
        /// Bit 0 is ModifyGroup and bit 9 is SeeTradeHistory. For example, rights 66 (2 + 64) gives
        /// SeeAccounts and SeeOrders only. SeeGroup is always true, so any group created this way
        /// is visible.
        /// </summary>
        public static ManagerRightsGroup Create(short id, string group, int rights)
        {
            return new ManagerRightsGroup
            {
                GroupId = id,
                GroupName = group,
                SeeGroup = true,
                ModifyGroup = (rights & (1 << 0)) != 0,
                SeeAccounts = (rights & (1 << 1)) != 0,
                ModifyAccounts = (rights & (1 << 2)) != 0,
                CreateAccounts = (rights & (1 << 3)) != 0,
                BalanceAccounts = (rights & (1 << 4)) != 0,
                CreditAccounts = (rights & (1 << 5)) != 0,
                SeeOrders = (rights & (1 << 6)) != 0,
                ModifyOrders = (rights & (1 << 7)) != 0,
                CreateOrders = (rights & (1 << 8)) != 0,
                SeeTradeHistory = (rights & (1 << 9)) != 0
            };
        }

        /// <summary>
        /// Inverse of Create for bits 0 to 9. SeeGroup is not encoded, so Create(id, name,
        /// RightsToInt()) reproduces the flags only because Create sets SeeGroup to true.
        /// </summary>
        public int RightsToInt()
        {
            int value = 0;
            value |= ModifyGroup ? (1 << 0) : 0;
            value |= SeeAccounts ? (1 << 1) : 0;
            value |= ModifyAccounts ? (1 << 2) : 0;
            value |= CreateAccounts ? (1 << 3) : 0;
            value |= BalanceAccounts ? (1 << 4) : 0;
            value |= CreditAccounts ? (1 << 5) : 0;
            value |= SeeOrders ? (1 << 6) : 0;
            value |= ModifyOrders ? (1 << 7) : 0;
            value |= CreateOrders ? (1 << 8) : 0;
            value |= SeeTradeHistory ? (1 << 9) : 0;
            return value;
        }

        /// <summary>
        /// Copies all flags and both identity fields. ManagerRights uses it when copying maps, so
        /// the copies can change independently.
        /// </summary>
        public ManagerRightsGroup Clone()
        {
            return new ManagerRightsGroup
            {
                GroupId = GroupId,
                GroupName = GroupName,
                SeeGroup = SeeGroup,
                ModifyGroup = ModifyGroup,
                SeeAccounts = SeeAccounts,
                ModifyAccounts = ModifyAccounts,
                CreateAccounts = CreateAccounts,
                BalanceAccounts = BalanceAccounts,
                CreditAccounts = CreditAccounts,
                SeeOrders = SeeOrders,
                ModifyOrders = ModifyOrders,
                CreateOrders = CreateOrders,
                SeeTradeHistory = SeeTradeHistory
            };
        }


        /// <summary>
        /// Holds members unknown to this contract so they survive a data-contract round trip.
        /// </summary>
        public virtual ExtensionDataObject ExtensionData { get { return this.theData; } set { this.theData = value; } }

        [NonSerialized]
        private ExtensionDataObject theData;
    }

    /// <summary>
    /// Holds a Guid id, a manager id, a Groups string and an integer mask, with no decoding of its
    /// own.
    /// </summary>
    [DataContract]
    public class ManagerRightsGroupInfo : IExtensibleDataObject
    {
        [DataMember]
        public Guid Id { get; set; }
        [DataMember]
        public short ManagerId { get; set; }
        [DataMember]
        public string Groups { get; set; }
        [DataMember]
        public int Rights { get; set; }

        public virtual ExtensionDataObject ExtensionData { get { return this.theData; } set { this.theData = value; } }

        [NonSerialized]
        private ExtensionDataObject theData;

        /// <summary>
        /// Copies the four data members; the Groups string is shared, which is harmless because
        /// strings are immutable.
        /// </summary>
        public ManagerRightsGroupInfo Clone()
        {
            ManagerRightsGroupInfo right = new ManagerRightsGroupInfo
            {
                Id = this.Id,
                ManagerId = this.ManagerId,
                Groups = this.Groups,
                Rights = this.Rights
            };
            return right;
        }
    }


    /// <summary>
    /// ManagerRights also stores these objects under symbol names, so one object can answer both
    /// security and symbol checks.
    /// </summary>
    [DataContract]
    public class ManagerRightsSecurity : IExtensibleDataObject
    {
        [DataMember][Description("Security Id")]  public short SecurityId { get; set; }
        [DataMember][Description("Security Name")] public string SecurityName { get; set; }
        [DataMember][Description("Allow to see Security")] public bool SeeSymbolSecurity { get; set; }
        [DataMember][Description("Allow to modify Security")] public bool ModifySymbolSecurity { get; set; }
        [DataMember][Description("Allow to see symbols")] public bool SeeSymbols { get; set; }
        [DataMember][Description("Allow to modify Symbols in the Security")] public bool ModifySymbols { get; set; }
        [DataMember][Description("Allow to create Symbols in the Security")] public bool CreateSymbols { get; set; }
        [DataMember][Description("Allow to see feed data for the Security")] public bool SeeSymbolTicks { get; set; }
        [DataMember][Description("Allow to generate feed data for the Security")] public bool SendSymbolTicks { get; set; }

        /// <summary>
        /// 63 is bits 0 to 5 all set, one bit for each flag Create reads.
        /// </summary>
        public static int GetFullAccessRights()
        {
            return 63;
        }

        /// <summary>
        /// Bit 0 is ModifySymbolSecurity and bit 5 is SendSymbolTicks. For example, rights 18 (2 +
        /// 16) gives SeeSymbols and SeeSymbolTicks. SeeSymbolSecurity is always true.
        /// </summary>
        public static ManagerRightsSecurity Create(short id, string security, int rights)
        {
            return new ManagerRightsSecurity
            {
                SecurityId = id,
                SecurityName = security,
                SeeSymbolSecurity = true,
                ModifySymbolSecurity = (rights & (1 << 0)) != 0,
                SeeSymbols = (rights & (1 << 1)) != 0,
                ModifySymbols = (rights & (1 << 2)) != 0,
                CreateSymbols = (rights & (1 << 3)) != 0,
                SeeSymbolTicks = (rights & (1 << 4)) != 0,
                SendSymbolTicks = (rights & (1 << 5)) != 0
            };
        }

        /// <summary>
        /// Inverse of Create for bits 0 to 5; SeeSymbolSecurity is not encoded because Create
        /// always sets it.
        /// </summary>
        public int RightsToInt()
        {
            int value = 0;
            value |= ModifySymbolSecurity ? (1 << 0) : 0;
            value |= SeeSymbols ? (1 << 1) : 0;
            value |= ModifySymbols ? (1 << 2) : 0;
            value |= CreateSymbols ? (1 << 3) : 0;
            value |= SeeSymbolTicks ? (1 << 4) : 0;
            value |= SendSymbolTicks ? (1 << 5) : 0;
            return value;
        }

        /// <summary>
        /// Copies all nine data members, giving a separate object that is not shared with any
        /// symbol entries.
        /// </summary>
        public ManagerRightsSecurity Clone()
        {
            return new ManagerRightsSecurity
            {
                SecurityId = this.SecurityId,
                SecurityName = this.SecurityName,
                SeeSymbolSecurity = this.SeeSymbolSecurity,
                ModifySymbolSecurity = this.ModifySymbolSecurity,
                SeeSymbols = this.SeeSymbols,
                ModifySymbols = this.ModifySymbols,
                CreateSymbols = this.CreateSymbols,
                SeeSymbolTicks = this.SeeSymbolTicks,
                SendSymbolTicks = this.SendSymbolTicks
            };
        }


        public virtual ExtensionDataObject ExtensionData { get { return this.theData; } set { this.theData = value; } }
        [NonSerialized]
        private ExtensionDataObject theData;

    }

    /// <summary>
    /// Carries a Guid id, a manager id, a Securities string and an integer mask; nothing here
    /// decodes the mask.
    /// </summary>
    [DataContract]
    public class ManagerRightsSecurityInfo : IExtensibleDataObject
    {
        [DataMember]
        public Guid Id { get; set; }
        [DataMember][Description("Manager's identifier")]
        public short ManagerId { get; set; }
        [DataMember][Description("Securuties wildcard")]
        public string Securities { get; set; }
        [DataMember][Description("Security Right Bit Mask")]
        public int Rights { get; set; }

        /// <summary>
        /// Copies the four data members into a new instance.
        /// </summary>
        public ManagerRightsSecurityInfo Clone()
        {
            return new ManagerRightsSecurityInfo
            {
                Id = this.Id,
                ManagerId = this.ManagerId,
                Securities = this.Securities,
                Rights = this.Rights
            };
        }

        public virtual ExtensionDataObject ExtensionData { get { return this.theData; } set { this.theData = value; } }

        [NonSerialized]
        private ExtensionDataObject theData;
    }
}
