/*
 * A trade request that applies an amount to an account's balance, with a comment. ToString builds
 * its brief text starting from this object and appends the login, amount and comment.
 */
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class AccountBalanceRequest : TradeRequest
    {
        [DataMember]
        public int AccountLogin { get; set; }

        [DataMember]
        public decimal Amount { get; set; }

        [DataMember]
        public string Comment { get; set; }

        public override string ToString()
        {
            var bld = new Common.BriefToStringBuilder(this);
            bld.Append("AccountLogin", AccountLogin);
            bld.Append("Amount", Amount);
            bld.Append("Comment", Comment);
            return bld.GetResult();
        }

        /// <summary>
        /// Sets only these three members; the inherited members, including ManagerOptions, keep
        /// their defaults.
        /// </summary>
        public static  AccountBalanceRequest Create(int AccountLogin,decimal Amount,string Comment) =>
          new AccountBalanceRequest{ AccountLogin = AccountLogin, Amount = Amount, Comment = Comment };
    }
}
