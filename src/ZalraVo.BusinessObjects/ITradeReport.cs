/*
 * Read-only view of one trade transaction: its identity, type, reason and time, then order,
 * position, commission, swap and balance details, and comments and tags. TradeReport implements
 * it, and TradeReport's copy constructor reads its values through it.
 */
using System;

namespace ZalraVo.BusinessObjects
{
    public interface ITradeReport
    {
        long Id{ get; }
        TradeTransTypes TrType{ get; }
        TradeTransReasons TrReason{ get; }
        DateTime TrTime{ get; }
        long OrderId{ get; }
        string ClientOrderId { get; }
        /// <summary>
        /// Order and position members are nullable, so a report may carry no value for them, while
        /// Id, OrderId, TrTime and Magic are non-nullable and always hold a value, even if it is
        /// the type's default.
        /// </summary>
        OrderSides? Side{ get; }
        OrderTypes? OrderType{ get; }
        DateTime? OrderCreated{ get; }
        DateTime? OrderModified{ get; }
        string Symbol { get; }
        string SymbolAlias { get; }
        decimal? OrderAmount { get; }
        decimal? OrderRemainingAmount { get; }
        decimal? OrderLastFillAmount { get; }
        decimal? OrderFillPrice { get; }
        decimal? OrderPrice { get; }
        decimal? OrderStopPrice { get; }
        long? PosId { get; }
        decimal? PosAmount { get; }
        decimal? PosRemainingAmount { get; }
        decimal? PosLastAmount { get; }
        decimal? PosOpenPrice { get; }
        DateTime? PosOpened { get; }
        decimal? PosClosePrice { get; }
        DateTime? PosClosed { get; }
        decimal? Commission { get; }
        decimal? Swap { get; }
        decimal? Balance { get; }
        decimal? BalanceMovement { get; }
        string BalanceCurrency { get; }
        string PlatformComment { get; }
        string UserComment { get; }
        string UserTag { get; }
        int Magic { get; }
        decimal? StopLoss { get; }
        decimal? TakeProfit { get; }
    }
}
