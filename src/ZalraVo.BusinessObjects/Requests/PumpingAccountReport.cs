/*
 * Manager account report carrying one update for an account in a group: an update kind, a
 * transaction kind and an untyped value.
 */
namespace ZalraVo.BusinessObjects.Requests
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class PumpingAccountReport : ManagerAccountReport
    {
        [DataMember]
        public String Group { get; set; }

        [DataMember]
        public PumpingUpdateType UpdateType { get; set; }

        [DataMember]
        public PumpingTransactionType Trans { get; set; }

        [DataMember]
        public object Value { get; set; }

        /// <summary>
        /// The only constructor takes the update type before the transaction, while PumpingUpdate's
        /// constructor takes them in the opposite order, so positional arguments must follow each
        /// signature.
        /// </summary>
        public PumpingAccountReport(int accountId, string group, PumpingUpdateType type, PumpingTransactionType trans, object value)
        {
            AccountId = accountId;
            Group = group;
            UpdateType = type;
            Trans = trans;
            Value = value;
        }
    }
}
