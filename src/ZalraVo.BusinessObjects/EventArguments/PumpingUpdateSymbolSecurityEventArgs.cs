/*
 * Immutable event payload for a symbol security update: the pumping transaction type, the symbol
 * security data and an integer configuration version. The constructor fixes all three and no
 * setter exists to change them afterwards.
 */
using System;

namespace ZalraVo.BusinessObjects.EventArguments
{
    public class PumpingUpdateSymbolSecurityEventArgs:EventArgs
    {
        private readonly PumpingTransactionType _transactionType;
        private readonly SymbolSecurity _symbolSecurity;
        private readonly int _configVersion;

        public PumpingUpdateSymbolSecurityEventArgs(PumpingTransactionType transactionType, SymbolSecurity symbolSecurity, int configVersion)
        {
            _transactionType = transactionType;
            _symbolSecurity = symbolSecurity;
            _configVersion = configVersion;
        }

        public PumpingTransactionType TransactionType { get { return _transactionType; } }

        public SymbolSecurity SymbolSecurity { get { return _symbolSecurity; } }

        public int ConfigVersion { get { return _configVersion; } }
    }
}
