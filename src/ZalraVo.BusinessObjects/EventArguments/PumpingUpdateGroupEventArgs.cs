/*
 * Event data for a group update: the transaction type, the GroupInfo affected and a configuration
 * version, all fixed at construction.
 */
using System;

namespace ZalraVo.BusinessObjects.EventArguments
{
	public class PumpingUpdateGroupEventArgs : EventArgs
    {
        private readonly PumpingTransactionType _transactionType;
		private readonly GroupInfo _group;
        private readonly int _configVersion;

        public PumpingUpdateGroupEventArgs(PumpingTransactionType transactionType, GroupInfo group, int configVersion)
        {
			_transactionType = transactionType;
			_group = group;
            _configVersion = configVersion;
        }

		public PumpingTransactionType TransactionType
        {
			get { return _transactionType; }
        }
        
		public GroupInfo Group
        {
			get { return _group; }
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
