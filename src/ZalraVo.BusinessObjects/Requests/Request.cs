/*
 * The root of all requests. It holds two local tag objects that are not serialized, a serialized
 * Level, and journal header and type values that subclasses can override. ExtensionData keeps
 * unknown data members, so they survive a round trip through the DataContract serializer.
 */
using System;
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects.Messaging;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public abstract class Request : IExtensibleDataObject
    {
        [IgnoreDataMember]
        public object Tag { get; set; }

        [IgnoreDataMember]
        public object Tag2 { get; set; }

        [DataMember]
        public TradeMessageLevels Level { get; set; }

        /// <summary>
        /// Defaults to ToString, so subclasses that override ToString also change this header.
        /// </summary>
        public virtual string JournalTrHeader { get { return ToString(); } }

        /// <summary>
        /// Unknown unless a subclass overrides it.
        /// </summary>
        public virtual JournalTransactionTypes JournalTrType { get { return JournalTransactionTypes.Unknown; } }

        #region IExtensibleDataObject Members

        [NonSerialized]
        private ExtensionDataObject theData;

        public virtual ExtensionDataObject ExtensionData
        {
            get { return theData; }
            set { theData = value; }
        }

        #endregion
    }
}
