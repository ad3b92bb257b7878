/*
 * Carries one request routed to a dealer: the requesting account, login and group, the request
 * type, and separate payload members for a new order, a modify, a position close and a cancel. It
 * also carries balance, current price, copies of the affected orders and a transaction token. This
 * class never checks the payloads against RequestType. ToString gives a short form for logs.
 */
using System;
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects.Messaging;
using ZalraVo.BusinessObjects.Requests;
using ZalraVo.Common;

namespace ZalraVo.BusinessObjects
{
	[DataContract]
    public class DealerRequest : IExtensibleDataObject
    {
		[DataMember]
		public DateTime Timestamp { get; set; }
		[DataMember]
		public Int64 RequestId { get; set; }
		[DataMember]
		public int AccountId { get; set; }
		[DataMember]
        public int AccountLogin { get; set; }
        [DataMember]
		public DealerReqTypes RequestType { get; set; }
		[DataMember]
		public string Group { get; set; }
		[DataMember]
        public Int16 GroupId { get; set; }
		[DataMember]
		public decimal Balance { get; set; }
		[DataMember]
		public Int64 OrderId { get; set; }
		[DataMember]
		public OrderReplaceRequest ModifyInfo { get; set; }
        [DataMember]
		public OpenOrderRequest NewOrderInfo { get; set; }
        [DataMember]
        public ClosePositionRequest PositionInfo { get; set; }
        [DataMember]
        public CancelOrderRequest CancelInfo { get; set; }
        [DataMember]
        public Int16 ToDealer { get; set; }
		[DataMember]
		public decimal CurrentPrice { get; set; }
		[DataMember]
		public Order OrderCopy { get; set; }
		[DataMember]
		public Order ByOrderCopy { get; set; }
		/// <summary>
		/// DealerResponse.CreateFromRequest copies this token into the reply alongside RequestId,
		/// which ties the request and the response together.
		/// </summary>
		[DataMember]
		public TransactionToken TToken { get; set; }

		/// <summary>
		/// Lists the id, request type, account id and login, then adds OrderId through
		/// AppendNotNull. Payloads, prices and order copies are not included.
		/// </summary>
		public override string ToString()
		{
			var builder = new BriefToStringBuilder(this);
			builder.Append("Id", RequestId);
			builder.Append("RequestType", RequestType);
			builder.Append("AccountId", AccountId);
			builder.Append("AccountLogin", AccountLogin);
			builder.AppendNotNull("OrderId", OrderId);
			return builder.GetResult();
		}

        [NonSerialized]
        private ExtensionDataObject theData;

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
