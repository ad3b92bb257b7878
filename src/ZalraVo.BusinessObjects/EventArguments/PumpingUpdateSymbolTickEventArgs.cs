/*
 * Immutable event payload that pairs a pumping transaction type with one symbol tick. The
 * constructor sets both values once and handlers read them through getters only.
 */
using System;

namespace ZalraVo.BusinessObjects.EventArguments
{
    public class PumpingUpdateSymbolTickEventArgs:EventArgs
    {
        private readonly PumpingTransactionType _transactionType;
        private readonly SymbolTick _symbolTick;

        public PumpingUpdateSymbolTickEventArgs(PumpingTransactionType transactionType, SymbolTick symbolTick)
        {
            _transactionType = transactionType;
            _symbolTick = symbolTick;
        }

        public PumpingTransactionType TransactionType { get { return _transactionType; } }

        public SymbolTick SymbolTick { get { return _symbolTick; } }
    }
}
