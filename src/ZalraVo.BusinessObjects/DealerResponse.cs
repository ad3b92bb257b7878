/*
 * Carries a dealer's answer to a DealerRequest: the matching request id, a resolution with a
 * reject reason, an optional price and amount, an order tag and the transaction token.
 * CreateFromRequest starts a reply bound to its request, and the caller then fills in the outcome.
 */
using System;
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects.Messaging;
using ZalraVo.Common;

namespace ZalraVo.BusinessObjects
{
	[DataContract]
	public class DealerResponse : IExtensibleDataObject
	{
		[DataMember]
		public Int64 RequestId { get; set; }
		[DataMember]
		public DealerRequestResolutions Resolution { get; set; }
		[DataMember]
		public DealerRejectReasons RejectReason { get; set; }
		/// <summary>
		/// Nullable so that a reply can leave out a price; ToString passes Price and Amount through
		/// AppendNotNull.
		/// </summary>
		[DataMember]
		public decimal? Price { get; set; }
		[DataMember]
		public decimal? Amount { get; set; }
        [DataMember]
        public String OrderTag { get; set; }
		[DataMember]
		public TransactionToken TToken { get; set; }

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

		public override string ToString()
		{
			var builder = new BriefToStringBuilder(this);
			builder.Append("RequestId", RequestId);
			builder.Append("Resolution", Resolution);
			builder.AppendNotNull("Price", Price);
			builder.AppendNotNull("Amount", Amount);
			return builder.GetResult();
		}

        /// <summary>
        /// Copies only RequestId and TToken. Resolution and RejectReason keep their enum default
        /// values until set. A null request throws NullReferenceException.
        /// </summary>
        public static DealerResponse CreateFromRequest(DealerRequest request)
        {
            return new DealerResponse() { RequestId = request.RequestId, TToken = request.TToken };
        }
	}
}
