/*
 * An abstract account-scoped trade request carrying a manager tag and option flags.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public abstract class TradeRequest : AccountScopeRequest
    {
        [DataMember]
        public string AccountManagerTag { get; set; }
        [DataMember]
        public TradeRequestOptions ManagerOptions { get; set; }

        /// <summary>
        /// Not a separate member: it reads the SkipDealing flag of ManagerOptions, and setting it
        /// reassigns ManagerOptions through ToFlag.
        /// </summary>
        public bool SkipDealing { get { return ManagerOptions.IsFlagSet(TradeRequestOptions.SkipDealing); } set { ManagerOptions = ManagerOptions.ToFlag(TradeRequestOptions.SkipDealing, value); } }
    }
}
