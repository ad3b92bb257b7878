/*
 * Account contracts: IAccountSummary exposes calculated profit, equity, margin and margin level
 * together with an IsCalculated flag, and IAccountInfo exposes balance, leverage, balance currency
 * and the account's IOrderModel orders. AccountInfo is a data contract that carries just AccountId
 * and keeps unknown data-contract members in theData through IExtensibleDataObject, so a
 * deserialize-then-serialize round trip writes them back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    public interface IAccountSummary
    {
        bool IsCalculated { get; }
        decimal Profit { get; }
        decimal Equity { get; }
        decimal Margin { get; }
        decimal MarginLevel { get; }
        
    }

    public interface IAccountInfo
    {
        int Id { get; }
        decimal Balance { get; }
        int Leverage { get; }
        string BalanceCurrency { get; }
        IEnumerable<IOrderModel> Orders { get; }
    }

    /// <summary>
    /// One account as the server sends it in snapshots, reports and notifications.
    /// </summary>
    [DataContract]
    public class AccountInfo : IExtensibleDataObject
    {
        [NonSerialized]
        private ExtensionDataObject theData;

        [DataMember]
        public int AccountId { get; set; }

        public virtual ExtensionDataObject ExtensionData
        {
            get { return theData; }
            set { theData = value; }
        }
    }
}
