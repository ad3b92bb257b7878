/*
 * A manager-level request carrying everything needed to create an account. This includes its
 * login, both passwords, group, accounting type, identity fields, flags, leverage and an opening
 * balance with its currency.
 */
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class AccountNewRequest : ManagerAccountRequest
    {
        [DataMember]
        public int AccountLogin { get; set; }

        [DataMember]
        public string AccountPassword { get; set; }

        [DataMember]
        public string AccountInvestorPassword { get; set; }

        [DataMember]
        public string Group { get; set; }

        /// <summary>
        /// Unlike AccountModifyRequest, every value-type member here is non-nullable. An unset
        /// Blocked or Readonly therefore reads false, and an unset Leverage or Balance reads 0,
        /// rather than being absent.
        /// </summary>
        [DataMember]
        public AccountingTypes AccountingType { get; set; }

        [DataMember]
        public string Comment { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public bool Blocked { get; set; }

        [DataMember]
        public bool Readonly { get; set; }

        [DataMember]
        public int Leverage { get; set; }

        [DataMember]
        public decimal Balance { get; set; }

        [DataMember]
        public string BalanceCurrency { get; set; }

        /// <summary>
        /// Sets all thirteen declared members from its arguments; inherited members keep their
        /// defaults.
        /// </summary>
        public static AccountNewRequest Create(int AccountLogin, string AccountPassword, string AccountInvestorPassword, string Group,
                                               AccountingTypes AccountingType, string Comment, string Name, string Email, bool Blocked,
                                               bool Readonly, int Leverage, decimal Balance, string BalanceCurrency) =>
            new AccountNewRequest { AccountLogin = AccountLogin, AccountPassword = AccountPassword, AccountInvestorPassword = AccountInvestorPassword, Group = Group,
                                    AccountingType = AccountingType, Comment = Comment, Name = Name, Email = Email, Blocked = Blocked,
                                    Readonly = Readonly, Leverage = Leverage, Balance = Balance, BalanceCurrency = BalanceCurrency };
    }
}
