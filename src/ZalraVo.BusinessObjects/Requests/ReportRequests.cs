/*
 * Enums used by report and session requests: history report formats, market history graph kinds,
 * account history modes, order execution events, session-drop and rollover scopes, notification
 * codes and close modes.
 */
using System;
using ZalraVo.BusinessObjects.Messaging;

namespace ZalraVo.BusinessObjects.Requests
{
    [Serializable]
    public enum HistoryReportType { BarGraph = 0, File = 1, BinData = 2 }

    public enum MarketHistoryGraphTypes { Ticks = 0, TicksWithLevel2 = 1, Bars = 2 }    
    
    public enum AccountHistoryModes { FillCapture, Full }
    
    public enum OrderExecutionEvents { Accepted, Allocated, Filled, Expired, Canceled, PendingCancel, PendingModify, Modified, ListOrders, Rejected }
    
    /// <summary>
    /// DropSessionsRequestType and RolloverRequestType have the same members and values, ByAccount
    /// 0, ByGroup 1 and All 2, but they are separate types and need an explicit cast to convert one
    /// into the other.
    /// </summary>
    public enum DropSessionsRequestType      { ByAccount, ByGroup, All }
    public enum RolloverRequestType          { ByAccount, ByGroup, All }

    public enum DropSessionsTargets { FIXSessions, ManagerSessions, AllSessions }

    public enum TradingSessionStatus { Closed, Opened }

    public enum PositionReportType
    {
        Login, Response, Rollover,
        CreatePosition, ModifyPosition, CancelPosition, ClosePosition,
    }

    public enum NotificationCodes
    {
        None,
        MarginCall,
        MarginCallRevocation,
        StopOut,
        Balance,
        Account,
    }

    public enum NotificationSeverities { Info, Warning, Error, }

    public enum PositionCloseTypes { Close, CloseBy, CloseAll }

    public enum CloseByTypes { CloseByUsingPartialOrders, CloseByUsingNewOrders }
}
