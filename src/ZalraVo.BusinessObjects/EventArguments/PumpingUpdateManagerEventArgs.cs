/*
 * Event data for a manager update: the transaction type, the ManagerInfo affected and a
 * configuration version, all fixed at construction and read-only.
 */
using System;

namespace ZalraVo.BusinessObjects.EventArguments
{
    public class PumpingUpdateManagerEventArgs : EventArgs
    {
        private readonly PumpingTransactionType _transactionType;
		private readonly ManagerInfo _manager;
        private readonly int _configVersion;

        public PumpingUpdateManagerEventArgs(PumpingTransactionType transactionType, ManagerInfo manager, int configVersion)
        {
			_transactionType = transactionType;
			_manager = manager;
            _configVersion = configVersion;
        }

		public PumpingTransactionType TransactionType
        {
			get { return _transactionType; }
        }
        
		public ManagerInfo Manager
        {
			get { return _manager; }
        }

        /// <summary>
        /// Stored exactly as passed in, with no check on its value.
        /// </summary>
        public int ConfigVersion
        {
            get { return _configVersion; }
        }
    }
}
