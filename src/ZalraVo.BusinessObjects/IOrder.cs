/*
 * Gives read-only access to an order's identity, prices, amounts, times, charges, tags and
 * options. Order implements it with settable properties, so code that holds only an IOrder cannot
 * change the order.
 */
using System;

namespace ZalraVo.BusinessObjects
{
    /// <summary>
    /// Read-only view of an order, as ObservableOrder.Properties hands it out.
    /// </summary>
    public interface IOrder
    {
        int RangeId { get; }
        int AccountLogin { get; }
        string Symbol { get; }
        string SymbolAlias { get; }
        long OrderId { get; }
        string ClientOrderId { get; }
        /// <summary>
        /// Nullable members can have no value, so callers must check HasValue before reading them.
        /// </summary>
        long? ParentOrderId { get; }
        decimal? Price { get; }
        decimal? StopPrice { get; }
        OrderSides Side { get; }
        OrderTypes Type { get; }
        OrderTypes InitialType { get; }
        OrderStatuses Status { get; }
        decimal Amount { get; }
        decimal RemainingAmount { get; }
        /// <summary>
        /// Created always has a value; the other times are nullable.
        /// </summary>
        DateTime Created { get; }
        DateTime? Modified { get; }
        DateTime? Filled { get; }
        decimal? StopLoss { get; }
        decimal? TakeProfit { get; }
        decimal? Profit { get; }
        decimal? Margin { get; }
        decimal AggrFillPrice { get; }
        decimal AverageFillPrice { get; }
        string Comment { get; }
        int Magic { get; }
        decimal? Commission { get; }
        decimal? AgentCommision { get; }
        decimal? Swap { get; }
        DateTime? Expired { get; }
        decimal? ClosePrice { get; }
        decimal? MarginRate { get; }
        string OrderUserTag { get; }
        string OrderManagerTag { get; }
        int Version { get; }
        OrderExecutionOptions Options { get; }
    }
}
