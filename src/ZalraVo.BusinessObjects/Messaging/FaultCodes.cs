/*
 * Numeric fault codes, grouped into blocks for general server faults, messaging, accounts and
 * logins, symbols and orders, files, and manager and configuration faults.
 */
namespace ZalraVo.BusinessObjects.Messaging
{
    /// <summary>
    /// Members without an explicit value count up from the previous one: InternalServerError is 1,
    /// Timeout is 51, LoginNotModified is 76 and ManagerSecurityNotFound is 313. Inserting a name
    /// inside a block shifts every later value in that block, so new names go at a block end or get
    /// an explicit value.
    /// </summary>
    public enum FaultCodes
    {
        Unknown = 0,
        InternalServerError,
        InvalidRequest,
        RequestExceedsLimits,
        LoginFailed,
        FeatureOffOrNotSupported,
        InvalidServerConfiguration,
        OperationFault,
        ServerTooBusy,

        UnknownMessage = 50,
        Timeout,

        AccountIsBlocked = 70,
        AccountIsReadonly,
        AccountTypeMismatch,
        AccountNotFound,
        AccountNotModified,

        LoginNotFound,
        LoginNotModified,

        ConversionNotFound = 98,
        CurencyNotFound = 99,
        SymbolNotFound = 100,
        SecurityNotFound = 101,

        PriceNotSpecified = 102,
        InvalidOrderType = 103,
        PositionNotFound = 104,
        InvalidPrice = 105,
        InvalidAmount = 106,
        NotEnoughMoney = 107,
        OffQuotes = 108,
        AnotherOperationIsPending = 109,
        DuplicateClientOrderId = 110,
        StopPriceIsNotSpecified = 111,
        TradeNotAllowed = 112,
        DealerReject = 113,
        OrderNotFound = 114,

        TradeSessionIsClosed = 115,

        InvalidMarketDepth = 116,
        PeriodicityNotFound = 117,

        InvalidExpirationTime = 118,

        GroupNotFound = 119,
        GroupSaveFault = 120,
        LoginSaveFault = 121,

        OrderOpenFault = 122,
        OrderModificationFault = 123,
        OrderActivationFault = 124,
        OrderCancelFault = 125,
        OrderCloseFault = 126,
        InvalidOrderState = 127,
        GroupSecurityNotFound = 128,
        FeedSourceNotFound = 129,

        FileNotFound = 201,
        FileChunkNotFound,

        /// <summary>
        /// The block that starts at 301 runs through 313 without gaps and covers manager, pumping,
        /// dealing and configuration faults.
        /// </summary>
        ManagerNotEnougRights = 301,
        ManagerSessionNotFound,
        ManagerSessionNotConnected,

        PumpingNotEnabled,
        DealingNotEnabled,

        InvalidDealerResponse,

        ConfigVersionConflict,
        DuplicateEntityFault,
        ConfigurationSaveFault,

        ManagerSessionDisconnected,
        ManagerNotFound,
        ManagerGroupNotFound,
        ManagerSecurityNotFound,
    }
}
