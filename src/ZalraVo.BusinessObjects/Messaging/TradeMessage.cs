/*
 * Carries a trade payload with its transaction token, range id, type and level as a data contract
 * that keeps unknown members, and gives a brief text summary.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Messaging
{
    [DataContract]
    public class TradeMessage : IExtensibleDataObject
    {
        public TradeMessage() 
        {
            // These defaults hold only for instances built with new; DataContractSerializer
            // creates objects without running constructors.
            RangeId = -1;
            Level = TradeMessageLevels.Client;
        }

        [DataMember]
        public TransactionToken Transaction { get; set; }

        [DataMember]
        public int RangeId { get; set; }

        [DataMember]
        public object Content { get; set; }

        [DataMember]
        public TradeMessageTypes MsgType { get; set; }

        [DataMember]
        public TradeMessageLevels Level { get; set; }

        #region IExtensibleDataObject Members

        [NonSerialized]
        ExtensionDataObject theData;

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
        #endregion

        public override string ToString()
        {
            var res = new ZalraVo.Common.BriefToStringBuilder();

            // Content is typed object, so only its runtime type name is shown; Transaction appears
            // only when not null.
            if(Content != null)
                res.Append("ContentType", Content.GetType().Name);
            res.Append("MsgType", MsgType);
            res.AppendNotNull("Transaction", Transaction);

            return res.GetResult();
        }
    }
}
