/*
 * A manager-level request carrying the account fields to change, selected by login. Blocked,
 * Readonly and Leverage are nullable here, unlike in AccountNewRequest, so a request can leave
 * them unset. The string fields can also stay null.
 */
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class AccountModifyRequest : ManagerAccountRequest
    {
        [DataMember]
        public int AccountLogin { get; set; }

        [DataMember]
        public string AccountPassword { get; set; }

        [DataMember]
        public string AccountInvestorPassword { get; set; }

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

        [DataMember]
        public int? Leverage { get; set; }

        [DataMember]
        public string InternalComment { get; set; }

        [DataMember]
        public string AccountTag { get; set; }

        /// <summary>
        /// Sets every member except InternalComment and AccountTag. Those two stay null unless they
        /// are assigned after Create returns, so callers that need them must set them separately.
        /// </summary>
        public static AccountModifyRequest Create(int AccountLogin, string AccountPassword, string AccountInvestorPassword, string Group,
                                               string Comment, string Name, string Email, bool? Blocked, bool? Readonly, int? Leverage) =>
            new AccountModifyRequest { AccountLogin = AccountLogin, AccountPassword = AccountPassword, AccountInvestorPassword = AccountInvestorPassword, Group = Group,
                                      Comment = Comment, Name = Name, Email = Email, Blocked = Blocked, Readonly = Readonly, Leverage = Leverage };
    }
}
