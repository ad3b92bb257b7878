/*
 * Shared enumerations for accounts, orders, journal transactions, dealing, pumping updates,
 * commissions, feeds, modules and login rights, plus ITimeStamped and FxPriceType, which are
 * declared in a second namespace within the same file. Most of these enums rely on implicit
 * numbering from zero, so a member's position in its list is its numeric value and reordering
 * members changes stored or transmitted numbers.
 */
using System;

namespace ZalraVo.BusinessObjects
{
    public enum AccMovementTypes { Balance, Trade, Rollover }

    public enum AccountingTypes { Gross, Net}
    /// <summary>
    /// OrderSides and OrderTypes use short as their underlying type, so integer casts to and from
    /// them go through short.
    /// </summary>
    public enum OrderSides : short { Buy, Sell }
    
    public enum OrderTypes : short { Market, Limit, Stop, Position }

    /// <summary>
    /// Only ImmediateOrCancel is defined, with value 2; as a Flags enum it is meant to be tested
    /// bitwise, e.g. (options &amp; OrderExecutionOptions.ImmediateOrCancel) != 0.
    /// </summary>
    [Flags]
    public enum OrderExecutionOptions : ushort
    {
        ImmediateOrCancel = 2,
    }

    public enum TradeTransReasons { Unknown }

    public enum TradeTransTypes
    {
        OrderOpened,
        OrderCanceled,
        OrderExpired,
        OrderFilled,
        PositionClosed,
        Balance,
        Credit,
        PositionOpened,
    }

    public enum JournalTransactionStates { InProgress, Succeeded, Rejected, Failed }

    public enum JournalTransactionTypes
    {
        Unknown,

        /// <summary>
        /// Values are grouped by hundreds: order operations from 100, listing queries from 151,
        /// feed requests from 200, session calls from 300 and replication from 400; a new member
        /// keeps the scheme only if it gets an explicit value inside its block.
        /// </summary>
        NewOrder = 100,
        ReplaceOrder = 101,
        CancelOrder = 102,
        ClosePosition = 103,

        GetAccoutnInfo = 104,
        Rollover = 105,

        ListOrders = 151,
        GetSessionStatus = 152,
        ListPositions = 153,
        GetTradeHistory = 154,

        FeedDataRequest = 200,
        FeedHistoryRequest = 201,

        Logon = 300, Logout = 301,

        ReplicateSymbols = 400,
        ReplicateExternalOrder = 401,
        ReplicationInit = 403,
        ReplicationNetting = 404,
    }

    public enum JournalEntrySeverities { Debug, Info, Warnign, Error }
    
    public enum MarginCalculationModes
    {
        Forex,
        CFD,
        Futures,
        CFD_Index,
        CFD_Leverage,  // 4 - CFDLEVERAGE - CFD in the external contract currency considering the leverage of the client account
    };

    /// <summary>
    /// Forex, CFD and Futures have the same values here, 0 to 2, as the members of the same names
    /// in MarginCalculationModes.
    /// </summary>
    public enum ProfitCalculationModes
    {
        Forex,
        CFD,
        Futures,
    }

    public enum DealerReqTypes
    {
        OpenOrder,
        ModifyOrder,
        CancelOrder,
        ClosePosition
    }

    public enum DealerRequestResolutions
    {
        Comfirm,
        Reject,
        Reset
    }

    public enum DealerRejectReasons
    {
        // Valid enum values
        NoDetails,
        NoMoney,
        OffQuotes,
        Timeout,

        // Internal error's enum values
        InternalError = 10,
    }

    public enum ExecutionModes { Automatic, External }

    /// <summary>
    /// Bit flags meant to be combined with |, e.g. CLIENT_FLAGS_HIDETICKS | CLIENT_FLAGS_HIDEUSERS
    /// gives 0x00000003.
    /// </summary>
    [Flags]
    public enum PumpingFlag
    {
        CLIENT_FLAGS_HIDETICKS   = 0x00000001, // send update for quotes
        CLIENT_FLAGS_HIDEUSERS   = 0x00000002, // send update for users
        CLIENT_FLAGS_FILTERTICKS = 0x00000080, // user is want to receive filtered quotes 
    }

    public enum PumpingUpdateType
    {
        PUMP_UPDATE_TICK,       // updated some tick
        PUMP_UPDATE_ACCOUNT,    // updated some account
        PUMP_UPDATE_TRADE,      // updated some trade
        PUMP_UPDATE_ACTIVATION, // MT4 TP/SL activation

        PUMP_UPDATE_CONFIGURATION,
        PUMP_UPDATE_MANAGERRIGHTS,
    }

    public enum PumpingTransactionType
    {
        TRANS_NONE      =-1,    // error
        TRANS_ADD       = 0,    // add
        TRANS_DELETE    = 1,    // delete
        TRANS_UPDATE    = 2     // update
    }

    public enum BulkType
    {
        BulkAccounts, BulkOrders,
    }

    /// <summary>
    /// StopLoss through Stopout are numbered 1 to 4 implicitly, and each rollback member is the
    /// negative of its activation, e.g. StopLoss is 1 and StopLossRollback is -1, so negating the
    /// value maps one to the other.
    /// </summary>
    public enum ActivationTypes
    {
        None = 0,
        StopLoss, TakeProfit, Pending, Stopout,

        StopLossRollback = -1,
        TakeProfitRollback = -2,
        PendingRollback = -3,
        StopoutRollback = -4,
    }

    public enum CommissionChargeType
    {
        PerLot, PerDeal
    }

    public enum CommissionValueType
    {
        Money, Points, Percentage,
    }

    public enum FeedSourceType
    {
        Aggregator,
        TradingPlatform,
        MetaQuotes,
        Generator
    }

    public enum ModuleTypes
    {
        Unknown,
        TradeServer, FeedServer,
        Host,

        AutomaticDealer,
        Replicator
    }

    public enum StreamingDirections
    {
        Forward, Backward,
    }

    public enum AuthenticationType
    {
        Plain, MD5,
    }

    public enum MarketDataUpdateType
    {
        FullSnapshot,
        Incremental
    }

    /// <summary>
    /// Full is 0, so it means that no flag is set, and Enum.HasFlag(LoginRights.Full) returns true
    /// for every value; Full can only be detected by equality. Blocked | Readonly gives 3.
    /// </summary>
    [Flags]
    public enum LoginRights
    {
        Full = 0,
        Blocked = 1,
        Readonly = 2,
    }
}

namespace ZalraVo.Common.Business
{
    public interface ITimeStamped
    {
        DateTime Time { get; }
    }

    public enum FxPriceType { Bid, Ask, None }
}
