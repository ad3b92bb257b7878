/*
 * Describes a rollover aimed at one account, one group or everything. Type marks which case
 * applies, and three factories each set Type together with its matching target. Account-scoped and
 * range-scoped manager requests wrap it in innerRequest, and their reports add no fields.
 */
namespace ZalraVo.BusinessObjects.Requests
{
    using System;
    using System.Runtime.Serialization;

    using ZalraVo.Common.Business;

    [DataContract]
    public class RolloverRequest : ManagerRequest
    {
        /// <summary>
        /// Group stays null, so only AccountLogin names the target.
        /// </summary>
        public static RolloverRequest CreateForAccount(int AccountLogin)
        {
            return new RolloverRequest
            {
                Type = RolloverRequestType.ByAccount,
                AccountLogin = AccountLogin
            };
        }

        /// <summary>
        /// AccountLogin stays null, so only Group names the target.
        /// </summary>
        public static RolloverRequest CreateForGroup(string group)
        {
            return new RolloverRequest
            {
                Type = RolloverRequestType.ByGroup,
                Group = group
            };
        }

        /// <summary>
        /// Leaves both AccountLogin and Group null.
        /// </summary>
        public static RolloverRequest CreateFull()
        {
            return new RolloverRequest
            {
                Type = RolloverRequestType.All
            };
        }

        [DataMember]
        public RolloverRequestType Type { get; set; }

        [DataMember]
        public int? AccountLogin { get; set; }

        [DataMember]
        public String Group { get; set; }
    }

    [DataContract]
    public class RolloverAccountRequest : ManagerAccountRequest
    {
        [DataMember]
        public RolloverRequest innerRequest;
    }

    [DataContract]
    public class RolloverAccountReport : ManagerAccountReport
    {
    }

    [DataContract]
    public class RolloverScopeRequest : ManagerRangeRequest
    {
        [DataMember]
        public RolloverRequest innerRequest;
    }

    [DataContract]
    public class RolloverScopeReport : ManagerRangeReport
    {
    }
}
