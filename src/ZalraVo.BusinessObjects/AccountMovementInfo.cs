/*
 * Carries one account movement across a data-contract boundary: its movement type, the amount, the
 * resulting balance, the currency and a comment.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class AccountMovementInfo : IExtensibleDataObject
    {
        [NonSerialized]
        private ExtensionDataObject theData;

        [DataMember]
        public AccMovementTypes MoveType { get; set; }
        [DataMember]
        public decimal Amount { get; set; }
        [DataMember]
        public decimal Balance { get; set; }
        [DataMember]
        public string Currency { get; set; }
        [DataMember]
        public string Comment { get; set; }

        /// <summary>
        /// Holds members that this contract version does not know, so they are kept through a read
        /// and a re-write.
        /// </summary>
        public virtual ExtensionDataObject ExtensionData
        {
            get
            {
                return theData;
            }
            set
            {
                theData = value;
            }
        }
    }
}
