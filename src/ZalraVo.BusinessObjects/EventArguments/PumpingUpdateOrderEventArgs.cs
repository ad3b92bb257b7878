/*
 * Immutable event payload that pairs a pumping transaction type with an order. The constructor
 * fixes both values and they can only be read afterwards, so every handler sees the same pair.
 */
using System;

namespace ZalraVo.BusinessObjects.EventArguments
{
    public class PumpingUpdateOrderEventArgs:EventArgs
    {
        private readonly PumpingTransactionType _transactionType;
        private readonly Order _order;

        public PumpingUpdateOrderEventArgs(PumpingTransactionType transactionType, Order order)
        {
            _transactionType = transactionType;
            _order = order;
        }

        public PumpingTransactionType TransactionType { get { return _transactionType; } }

        public Order Order { get {return _order; }}
    }
}
