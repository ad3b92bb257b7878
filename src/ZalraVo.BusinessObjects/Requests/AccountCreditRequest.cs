/*
 * A manager-level account request carrying a login, a credit amount, an optional expiration and a
 * comment.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class AccountCreditRequest : ManagerAccountRequest
    {
        [DataMember]
        public int AccountLogin { get; set; }

        [DataMember]
        public decimal Credit { get; set; }

        [DataMember]
        public DateTime? Expiration { get; set; }

        [DataMember]
        public string Comment { get; set; }

        /// <summary>
        /// Expiration is taken as non-nullable, so a request built here always has one. Leaving it
        /// null means setting the properties directly.
        /// </summary>
        public static AccountCreditRequest Create(int AccountLogin, decimal Credit, DateTime Expiration, string Comment) =>
            new AccountCreditRequest { AccountLogin = AccountLogin, Credit = Credit, Expiration = Expiration, Comment = Comment };
    }
}
