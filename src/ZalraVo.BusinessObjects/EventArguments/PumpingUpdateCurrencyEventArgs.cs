/*
 * Event data for a currency update: the transaction type, the CurrencyInfo affected and a
 * configuration version, all fixed at construction.
 */
using System;

namespace ZalraVo.BusinessObjects.EventArguments
{
    public class PumpingUpdateCurrencyEventArgs : EventArgs
    {
        private readonly PumpingTransactionType _transactionType;
		private readonly CurrencyInfo _currency;
        private readonly int _configVersion;

        public PumpingUpdateCurrencyEventArgs(PumpingTransactionType transactionType, CurrencyInfo currency, int configVersion)
        {
			_transactionType = transactionType;
			_currency = currency;
            _configVersion = configVersion;
        }

		public PumpingTransactionType TransactionType
        {
			get { return _transactionType; }
        }
        
		public CurrencyInfo Currency
        {
			get { return _currency; }
        }

        /// <summary>
        /// Passed through unchecked: any int, including a negative one, is stored as given.
        /// </summary>
        public int ConfigVersion
        {
            get { return _configVersion; }
        }
    }
}
