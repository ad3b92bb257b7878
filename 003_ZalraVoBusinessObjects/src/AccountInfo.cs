using System.Collections.Generic;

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
        /// <summary>
        /// Order models carry Margin, MarginRate and Profit setters for writing calculation results
        /// back.
        /// </summary>
        IEnumerable<IOrderModel> Orders { get; }
    }
}
