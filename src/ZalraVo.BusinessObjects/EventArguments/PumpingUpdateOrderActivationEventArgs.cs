/*
 * Immutable event payload that carries a pumping transaction type together with the order and the
 * activation it concerns. The constructor sets all three values once, and handlers can only read
 * them back through getters.
 */
using System;

namespace ZalraVo.BusinessObjects.EventArguments
{
    public class PumpingUpdateOrderActivationEventArgs:EventArgs
    {
        private readonly PumpingTransactionType _transactionType;
        private readonly Order _order;
        private readonly ActivationInfo _activation;

        public PumpingUpdateOrderActivationEventArgs(PumpingTransactionType transactionType, Order order, ActivationInfo activation)
        {
            _transactionType = transactionType;
            _order = order;
            _activation = activation;
        }

        public PumpingTransactionType TransactionType { get { return _transactionType; } }

        public Order Order { get { return _order; } }

        public ActivationInfo Activation { get { return _activation; }}
    }
}
