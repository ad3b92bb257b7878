/*
 * Event data for a feed source update: the transaction type, the FeedSource affected and a
 * configuration version, all fixed at construction and read-only afterwards.
 */
using System;

namespace ZalraVo.BusinessObjects.EventArguments
{
    public class PumpingUpdateFeedSourceEventArgs : EventArgs
    {
        private readonly PumpingTransactionType _transactionType;
        private readonly FeedSource _feedSource;
        private readonly int _configVersion;

        public PumpingUpdateFeedSourceEventArgs(PumpingTransactionType transactionType, FeedSource feedSource, int configVersion)
        {
            _transactionType = transactionType;
            _feedSource = feedSource;
            _configVersion = configVersion;
        }

        public PumpingTransactionType TransactionType
        {
            get { return _transactionType; }
        }

        public FeedSource FeedSource
        {
            get { return _feedSource; }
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
