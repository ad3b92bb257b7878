/*
 * Requests a change to an existing order, which is named either by server OrderId or by client
 * order id. Each order field is nullable, so callers set only what they pass, and ToString lists
 * only the fields that are set. The journal header takes its id text from GetOrderIdForLog. Both
 * Create factories copy the one price into Price and into StopPrice.
 */
namespace ZalraVo.BusinessObjects.Requests
{
    using System;
    using System.Runtime.Serialization;
    using ZalraVo.Common.Business;
    using ZalraVo.Common;

    [DataContract]
    public class OrderReplaceRequest : TradeRequest
    {
        /// <summary>
        /// Shown as ClReqId in ToString.
        /// </summary>
        [DataMember]
        public string RequestClientId { get; set; }

        /// <summary>
        /// The journal header prefers this id over CliendOrderId when both are set.
        /// </summary>
        [DataMember]
        public long? OrderId { get; set; }

        [DataMember]
        public string CliendOrderId { get; set; }

        [DataMember]
        public string Symbol { get; set; }

        [DataMember]
        public OrderTypes? Type { get; set; }

        [DataMember]
        public OrderSides? Side { get; set; }

        [DataMember]
        public decimal? Amount { get; set; }

        [DataMember]
        public decimal? RemainingAmount { get; set; }

        [DataMember]
        public decimal? Price { get; set; }

        [DataMember]
        public decimal? StopPrice { get; set; }

        [DataMember]
        public decimal? SL { get; set; }

        [DataMember]
        public decimal? TP { get; set; }

        [DataMember]
        public decimal? Commision { get; set; }

        [DataMember]
        public DateTime? Expiration { get; set; }

        [DataMember]
        public string Comment { get; set; }

        [DataMember]
        public int? Magic { get; set; }

        [DataMember]
        public string OrderUserTag { get; set; }

        [DataMember]
        public string OrderManagerTag { get; set; }

        public override string JournalTrHeader => "Replace Order " + GetOrderIdForLog();

        public override JournalTransactionTypes JournalTrType => JournalTransactionTypes.ReplaceOrder;

        /// <summary>
        /// OrderId 42 gives "#42". If OrderId is null and the client id is "A1", the result is
        /// "cl:{A1}". With neither set it returns null, and the header becomes "Replace Order "
        /// with a trailing space, because concatenating null adds nothing.
        /// </summary>
        string GetOrderIdForLog()
        {
            if (OrderId != null)
                return "#" + OrderId;

            if (CliendOrderId != null)
                return "cl:{" + CliendOrderId + "}";

            return null;
        }

        public override string ToString()
        {
            // OrderId is given the "#{0}" format, which matches the "#" prefix used in the journal
            // header. RequestClientId and CliendOrderId appear as ClReqId and ClOrdId.
            return new BriefToStringBuilder(this)
                .AppendNotNull("ClReqId", RequestClientId)
                .AppendNotNull("OrderId", OrderId, "#{0}")
                .AppendNotNull("Symbol", Symbol)
                .AppendNotNull("Side", Side)
                .AppendNotNull("Type", Type)
                .AppendNotNull("Amount", Amount)
                .AppendNotNull("RemainingAmount", RemainingAmount)
                .AppendNotNull("Magic", Magic)
                .AppendNotNull("ClOrdId", CliendOrderId)
                .AppendNotNull("Price", Price)
                .AppendNotNull("StopPrice", StopPrice)
                .AppendNotNull("SL", SL)
                .AppendNotNull("TP", TP)
                .AppendNotNull("Expiration", Expiration)
                .AppendNotNull("Commision", Commision)
                .AppendNotNull("Comment", Comment)
                .AppendNotNull("OrderUserTag", OrderUserTag)
                .AppendNotNull("OrderManagerTag", OrderManagerTag)
                .GetResult();
        }

        /// <summary>
        /// Price goes into both Price and StopPrice, so a Price of 1.25 also gives a StopPrice of
        /// 1.25, and a null Price leaves both null. Symbol, Type, Side, Amount and CliendOrderId
        /// stay null. SkipDealing is set on the inherited property.
        /// </summary>
        public static OrderReplaceRequest Create(long OrderId, decimal? Price, decimal? SL, decimal? TP, string Comment, bool SkipDealing)
        {
            return new OrderReplaceRequest
            {
                OrderId = OrderId,
                Price = Price,
                StopPrice = Price,
                SL = SL,
                TP = TP,
                Comment = Comment,
                SkipDealing = SkipDealing
            };
        }

        /// <summary>
        /// Works like the shorter overload, adding Magic, Amount, RemainingAmount, Commision and
        /// Expiration. Price is again copied into StopPrice.
        /// </summary>
        public static OrderReplaceRequest Create(long OrderId, decimal? Price, decimal? SL, decimal? TP, string Comment, int? Magic, decimal? Amount,
            decimal? RemainingAmount, decimal? Commision, DateTime? Expiration, bool SkipDealing)
        {
            return new OrderReplaceRequest
            {
                OrderId = OrderId,
                Price = Price,
                StopPrice = Price,
                SL = SL,
                TP = TP,
                Comment = Comment,
                Magic = Magic,
                Amount = Amount,
                RemainingAmount = RemainingAmount,
                Commision = Commision,
                Expiration = Expiration,
                SkipDealing = SkipDealing,
            };
        }
    }
}
