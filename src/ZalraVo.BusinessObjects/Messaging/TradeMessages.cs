/*
 * Enums classifying trade messages by transaction state, delivery type and level.
 */
namespace ZalraVo.BusinessObjects.Messaging
{
    public enum TransactionStates { Request, Success, Fault, InProgress }

    public enum TradeMessageTypes { PointToPoint, Notification }

    public enum TradeMessageLevels { Client, Manager, System }
}
