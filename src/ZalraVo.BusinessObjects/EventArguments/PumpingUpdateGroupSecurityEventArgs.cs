/*
 * Event data for a group-to-security link update: the transaction type, the GroupSecurity affected
 * and a configuration version, all fixed at construction.
 */
using System;

namespace ZalraVo.BusinessObjects.EventArguments
{
	public class PumpingUpdateGroupSecurityEventArgs : EventArgs
    {
        private readonly PumpingTransactionType _transactionType;
        private readonly GroupSecurity _groupSecurity;
        private readonly int _configVersion;

        public PumpingUpdateGroupSecurityEventArgs(PumpingTransactionType transactionType, GroupSecurity groupSecurity, int configVersion)
        {
			_transactionType = transactionType;
			_groupSecurity = groupSecurity;
            _configVersion = configVersion;
        }

		public PumpingTransactionType TransactionType
        {
			get { return _transactionType; }
        }
        
        public GroupSecurity GroupSecurity
        {
			get { return _groupSecurity; }
        }

        /// <summary>
        /// Stored exactly as passed in; no range or ordering check is made against earlier events.
        /// </summary>
        public int ConfigVersion
        {
            get { return _configVersion; }
        }
    }
}
