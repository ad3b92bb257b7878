/*
 * Serializable request to cancel one order, identified by a server OrderId, a client order id or
 * both, plus journal text and a compact ToString for logs; Create builds the usual form from an
 * order id alone.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ZalraVo.Common;

namespace ZalraVo.BusinessObjects.Requests
{
    /// <summary>
    /// Client's request to Server to cancel an order
    /// </summary>
    [DataContract]
    public class CancelOrderRequest : TradeRequest
    {
        [DataMember]
        public string RequestClientId { get; set; }
        [DataMember]
        public long? OrderId { get; set; }
        [DataMember]
        public string CliendOrderId { get; set; }

        /// <summary>
        /// Null ids concatenate as empty text: OrderId 42 with no CliendOrderId gives "Cancel Order
        /// #42/".
        /// </summary>
        public override string JournalTrHeader
        {
            get { return "Cancel Order #" + OrderId + "/" + CliendOrderId; }
        }

        public override JournalTransactionTypes JournalTrType
        {
            get { return JournalTransactionTypes.CancelOrder; }
        }

        public override string ToString()
        {
            BriefToStringBuilder bldr = new BriefToStringBuilder(this);
            bldr.Append("ClReqId", RequestClientId);
            bldr.AppendNotNull("OrderId", OrderId, "#{0}");
            bldr.AppendNotNull("ClOrdId", CliendOrderId);
            return bldr.GetResult();
        }

        /// <summary>
        /// Leaves both client ids null and touches ManagerOptions only when SkipDealing is true.
        /// </summary>
        public static CancelOrderRequest Create(long OrderId, bool SkipDealing)
        {
            CancelOrderRequest request = new CancelOrderRequest();
            request.OrderId = OrderId;
            if (SkipDealing) request.ManagerOptions = TradeRequestOptions.SkipDealing;
            return request;
        }
    }
}
