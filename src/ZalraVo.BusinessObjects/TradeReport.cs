/*
 * Data contract for one trade transaction, with its members grouped into transaction, order,
 * position and balance sections; it implements ITradeReport for readers and ICloneable for copies.
 * The copy constructor reads its source member by member through ITradeReport, and Clone passes
 * this object to that constructor. The copied members are numbers, dates, enums, nullable values
 * and strings, so the copy shares no mutable object with the source through them.
 */
using System;
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects.Requests;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class TradeReport : AccountScopeReport, ICloneable, ITradeReport
    {
        /// <summary>
        /// Leaves the members declared here at their defaults: null for nullable and string
        /// members, 0 for Id, OrderId and Magic, DateTime.MinValue for TrTime, and the zero-valued
        /// member for TrType and TrReason.
        /// </summary>
        public TradeReport()
        {
        }

        /// <summary>
        /// Reads its values through ITradeReport, so any implementation can be the source, and
        /// members that exist only on TradeReport stay at their defaults. A null original throws
        /// NullReferenceException on the first read.
        /// </summary>
        public TradeReport(ITradeReport original)
        {
            Id = original.Id;
            OrderId = original.OrderId;
            ClientOrderId = original.ClientOrderId;
            TrType = original.TrType;
            TrTime = original.TrTime;
            Side = original.Side;
            Symbol = original.Symbol;
            SymbolAlias = original.SymbolAlias;
            OrderType = original.OrderType;
            OrderModified = original.OrderModified;
            OrderCreated = original.OrderCreated;
            OrderAmount = original.OrderAmount;
            OrderRemainingAmount = original.OrderRemainingAmount;
            OrderLastFillAmount = original.OrderLastFillAmount;
            OrderPrice = original.OrderPrice;
            OrderStopPrice = original.OrderStopPrice;
            OrderFillPrice = original.OrderFillPrice;
            PosId = original.PosId;
            PosAmount = original.PosAmount;
            PosRemainingAmount = original.PosRemainingAmount;
            PosLastAmount = original.PosLastAmount;
            PosOpenPrice = original.PosOpenPrice;
            PosOpened = original.PosOpened;
            PosClosePrice = original.PosClosePrice;
            PosClosed = original.PosClosed;
            Commission = original.Commission;
            Swap = original.Swap;
            Balance = original.Balance;
            BalanceMovement = original.BalanceMovement;
            BalanceCurrency = original.BalanceCurrency;
            PlatformComment = original.PlatformComment;
            UserComment = original.UserComment;
            UserTag = original.UserTag;
            Magic = original.Magic;
            TakeProfit = original.TakeProfit;
            StopLoss = original.StopLoss;
        }

        //Trans
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public long OrderId { get; set; }
        [DataMember]
        public string ClientOrderId { get; set; }
        [DataMember]
        public TradeTransTypes TrType { get; set; }
        [DataMember]
        public TradeTransReasons TrReason { get; set; }
        [DataMember]
        public DateTime TrTime { get; set; }
        
        //Order
        [DataMember]
        public OrderSides? Side { get; set; }
        [DataMember]
        public OrderTypes? OrderType { get; set; }
        [DataMember]
        public DateTime? OrderCreated { get; set; }
        [DataMember]
        public DateTime? OrderModified { get; set; }
        [DataMember]
        public string Symbol { get; set; }
        [DataMember]
        public string SymbolAlias { get; set; }
        
        /// <summary>
        /// It has no DataMember, so its value is computed when read and is never serialized.
        /// </summary>
        public string SymbolAliasOrName{ get { return this.SymbolAlias ?? Symbol; } }
        [DataMember]
        public decimal? OrderAmount { get; set; }
        [DataMember]
        public decimal? OrderRemainingAmount { get; set; }
        [DataMember]
        public decimal? OrderLastFillAmount { get; set; }
        [DataMember]
        public decimal? OrderPrice { get; set; }
        [DataMember]
        public decimal? OrderStopPrice { get; set; }
        [DataMember]
        public decimal? OrderFillPrice { get; set; }
        /// <summary>
        /// RequestPrice, RequestStopPrice and RequestTime are serialized like the other members but
        /// are not part of ITradeReport.
        /// </summary>
        [DataMember]
        public decimal? RequestPrice { get; set; }
        [DataMember]
        public decimal? RequestStopPrice {get; set;}
        [DataMember]
        public DateTime? RequestTime { get; set; }

        //Position
        [DataMember]
        public long? PosId { get; set; }
        [DataMember]
        public decimal? PosAmount { get; set; }
        [DataMember]
        public decimal? PosRemainingAmount { get; set; }
        [DataMember]
        public decimal? PosLastAmount { get; set; }
        [DataMember]
        public decimal? PosOpenPrice { get; set; }
        [DataMember]
        public DateTime? PosOpened { get; set; }
        [DataMember]
        public decimal? PosClosePrice { get; set; }
        [DataMember]
        public DateTime? PosClosed { get; set; }
        [DataMember]
        public decimal? Commission { get; set; }
        [DataMember]
        public decimal? Swap { get; set; }
        [DataMember]
        public decimal? Balance { get; set; }
        [DataMember]
        public decimal? BalanceMovement { get; set; }
        [DataMember]
        public string BalanceCurrency { get; set; }
        [DataMember]
        public string PlatformComment { get; set; }
        [DataMember]
        public string UserComment { get; set; }
        [DataMember]
        public string UserTag { get; set; }
        [DataMember]
        public int Magic { get; set; }
        [DataMember]
        public decimal? StopLoss { get; set; }
        [DataMember]
        public decimal? TakeProfit { get; set; }

        /// <summary>
        /// Only a Side holding Sell gives "SELL"; both Buy and a null Side give "BUY". It has no
        /// DataMember, so it is not serialized.
        /// </summary>
        public string SideString { get {
            var val = Side;
            return val == OrderSides.Sell && val.HasValue ? "SELL" : "BUY";
        } }

        #region ICloneable Members

        /// <summary>
        /// Returns a new TradeReport built by the copy constructor, typed as object as ICloneable
        /// requires.
        /// </summary>
        public object Clone()
        {
            return new TradeReport(this);
        }

        #endregion
    }
}
