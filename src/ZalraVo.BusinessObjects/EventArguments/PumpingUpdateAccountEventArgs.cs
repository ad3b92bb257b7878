/*
 * Event data for an account update, pairing the transaction type with the affected AccountInfo.
 * Unlike the configuration update arguments, it carries no configuration version.
 */
using System;

namespace ZalraVo.BusinessObjects.EventArguments
{
    public class PumpingUpdateAccountEventArgs : EventArgs
    {
        private readonly PumpingTransactionType _transactionType;
		private readonly AccountInfo _account;

        public PumpingUpdateAccountEventArgs(PumpingTransactionType transactionType, AccountInfo account)
        {
			_transactionType = transactionType;
			_account = account;
        }

		public PumpingTransactionType TransactionType
        {
			get { return _transactionType; }
        }
        
		public AccountInfo Account
        {
			get { return _account; }
        }
    }
}
