/*
 * Account-scoped report of an order state change: the Event kind, the Order, the client's tag, and
 * optional fill, reject and profit details held in three small data-contract classes, each with an
 * empty constructor and one that fills all of its members.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    /// <summary>
    /// Server's report on any order state change to Client
    /// </summary>
    [DataContract]
    public class ExecutionReport : AccountScopeReport
    {
        [DataMember]
        public OrderExecutionEvents Event { get; set; }
        [DataMember]
        public Order Order { get; set; }
        [DataMember]
        public string ClientRequestTag { get; set; }
        /// <summary>
        /// Fill, Reject and Profit are reference types, so a report can leave any of them null.
        /// </summary>
        [DataMember]
        public ExecFillInfo Fill { get; set; }
        [DataMember]
        public TradeRejectInfo Reject { get; set; }
        [DataMember]
        public ExecProfitInfo Profit { get; set; }
    }

    [DataContract]
    public class ExecFillInfo
    {
        public ExecFillInfo()
        {
        }

        public ExecFillInfo(decimal fillAmount, decimal fillPrice)
        {
            Amount = fillAmount;
            Price = fillPrice;
        }

        [DataMember]
        public decimal Amount { get; set; }
        [DataMember]
        public decimal Price { get; set; }
    }

    [DataContract]
    public class ExecProfitInfo
    {
        public ExecProfitInfo()
        {
        }

        /// <summary>
        /// Parameters come in the order profit, balance, currency, unlike the member order Value,
        /// Currency, Balance; both numbers are decimals, so swapping them compiles without
        /// complaint.
        /// </summary>
        public ExecProfitInfo(decimal profit, decimal balance, string profitCurrency)
        {
            Value = profit;
            Balance = balance;
            Currency = profitCurrency;
        }

        [DataMember]
        public decimal Value { get; set; }
        [DataMember]
        public string Currency { get; set; }
        [DataMember]
        public decimal Balance { get; set; }
    }

    [DataContract]
    public class TradeRejectInfo
    {
        public TradeRejectInfo()
        {
        }

        public TradeRejectInfo(TradeRejectReasons code, string comment)
        {
            ReasonCode = code;
            Comment = comment;
        }

        [DataMember]
        public TradeRejectReasons ReasonCode { get; set; }
        [DataMember]
        public string Comment { get; set; }
    }
}
