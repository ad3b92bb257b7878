/*
 * An account-scoped request for trade history that carries a history format, an optional order id,
 * an optional from/to date range and streaming settings. Its fixed journal header and transaction
 * type label the request in the journal.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class TradeHistoryRequest : AccountScopeRequest
    {
        /// <summary>
        /// Streaming is created up front, so it is non-null until a caller assigns something else.
        /// </summary>
        public TradeHistoryRequest()
        {
            Streaming = new StreamingInfo();
        }

        [DataMember]
        public AccountHistoryModes HistoryFormat { get; set; }

        [DataMember]
        public long? OrderId { get; set; }

        [DataMember]
        public StreamingInfo Streaming { get; set; }

        [DataMember]
        public DateTime? fromDate { get; set; }

        [DataMember]
        public DateTime? toDate { get; set; }

        public override string JournalTrHeader
        {
            get { return "Get Trade History"; }
        }

        public override JournalTransactionTypes JournalTrType
        {
            get { return JournalTransactionTypes.GetTradeHistory; }
        }
    }
}
