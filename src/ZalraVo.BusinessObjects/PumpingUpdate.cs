/*
 * Carries one update for a range numbered RangeID: a transaction kind, an update kind and an
 * untyped value. All four are set through the only constructor, yet stay writable as public
 * fields.
 */
namespace ZalraVo.BusinessObjects
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class PumpingUpdate : IExtensibleDataObject
    {
        public PumpingUpdate(int rangeID, PumpingTransactionType trans, PumpingUpdateType type, object value)
        {
            RangeID = rangeID;
            Trans = trans;
            Type = type;
            Value = value;
        }

        [DataMember]
        public int RangeID;

        [DataMember]
        public PumpingTransactionType Trans;

        [DataMember]
        public PumpingUpdateType Type;

        /// <summary>
        /// Typed as object, so the class places no limit on what it holds.
        /// </summary>
        [DataMember]
        public object Value;

        [NonSerialized]
        private ExtensionDataObject theData;

        public virtual ExtensionDataObject ExtensionData
        {
            get { return theData; }
            set { theData = value; }
        }
    }
}
