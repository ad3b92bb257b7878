/*
 * Immutable event payload for a symbol configuration update: the pumping transaction type, the
 * symbol's configuration and an integer configuration version. The constructor sets all three once
 * and read-only properties expose them.
 */
using System;

namespace ZalraVo.BusinessObjects.EventArguments
{
    public class PumpingUpdateSymbolConfigEventArgs : EventArgs
    {
        private readonly PumpingTransactionType _transactionType;
        private readonly SymbolInfo _symbolConfig;
        private readonly int _configVersion;

        public PumpingUpdateSymbolConfigEventArgs(PumpingTransactionType transactionType, SymbolInfo symbolConfig, int configVersion)
        {
            _transactionType = transactionType;
            _symbolConfig = symbolConfig;
            _configVersion = configVersion;
        }

        public PumpingTransactionType TransactionType { get { return _transactionType; } }

        public SymbolInfo SymbolConfig { get { return _symbolConfig; } }

        public int ConfigVersion { get { return _configVersion; } }
    }
}
