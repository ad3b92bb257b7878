/*
 * Range-scoped counterpart of the account report: one update kind, transaction kind and untyped
 * value for a range.
 */
namespace ZalraVo.BusinessObjects.Requests
{
    using System.Runtime.Serialization;

    [DataContract]
    public class PumpingRangeReport : ManagerRangeReport
    {
        [DataMember]
        public PumpingUpdateType UpdateType { get; set; }

        [DataMember]
        public PumpingTransactionType Trans { get; set; }

        [DataMember]
        public object Value { get; set; }

        /// <summary>
        /// Fills the inherited RangeId. As with the account report, type comes before trans, unlike
        /// PumpingUpdate.
        /// </summary>
        public PumpingRangeReport(int range, PumpingUpdateType type, PumpingTransactionType trans, object value)
        {
            RangeId = range;
            UpdateType = type;
            Trans = trans;
            Value = value;
        }
    }
}
