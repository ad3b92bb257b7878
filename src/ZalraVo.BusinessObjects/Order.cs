/*
 * Holds one order as a WCF data contract. Every property is a DataMember and implements IOrder.
 * Through IExtensibleDataObject, DataContractSerializer stores members it does not know in
 * ExtensionData, and writes them back when the order is serialized again. The [Serializable] mark
 * also allows binary serialization, which leaves out the extension data. Clone gives a shallow
 * copy for callers that need their own instance to change.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    /// <summary>
    /// One order as the server sends it in reports and snapshots.
    /// </summary>
    [Serializable, DataContract]
    public class Order : IOrder, IExtensibleDataObject
    {
        /// <summary>
        /// NonSerialized keeps binary serialization from writing the extension data;
        /// DataContractSerializer reaches it only through the ExtensionData property.
        /// </summary>
        [NonSerialized]
        private ExtensionDataObject theData;

        /// <summary>
        /// Each property below is public get and set, so any holder of an Order, unlike an IOrder,
        /// can change it.
        /// </summary>
        [DataMember]
        public int RangeId { get; set; }

        [DataMember]
        public int AccountLogin { get; set; }

        [DataMember]
        public string Symbol { get; set; }

        [DataMember]
        public string SymbolAlias { get; set; }

        [DataMember]
        public long OrderId { get; set; }

        [DataMember]
        public string ClientOrderId { get; set; }

        [DataMember]
        public long? ParentOrderId { get; set; }

        [DataMember]
        public decimal? Price { get; set; }

        [DataMember]
        public decimal? StopPrice { get; set; }

        [DataMember]
        public OrderSides Side { get; set; }

        [DataMember]
        public OrderTypes Type { get; set; }

        [DataMember]
        public OrderTypes InitialType { get; set; }

        [DataMember]
        public OrderStatuses Status { get; set; }

        [DataMember]
        public decimal Amount { get; set; }

        [DataMember]
        public decimal RemainingAmount { get; set; }

        /// <summary>
        /// Created is not nullable, so an order without it deserializes with DateTime's default
        /// value.
        /// </summary>
        [DataMember]
        public DateTime Created { get; set; }

        [DataMember]
        public DateTime? Modified { get; set; }

        [DataMember]
        public DateTime? Filled { get; set; }

        [DataMember]
        public decimal? StopLoss { get; set; }

        [DataMember]
        public decimal? TakeProfit { get; set; }

        [DataMember]
        public decimal? Profit { get; set; }

        [DataMember]
        public decimal? Margin { get; set; }

        [DataMember]
        public decimal AggrFillPrice { get; set; }

        [DataMember]
        public decimal AverageFillPrice { get; set; }

        [DataMember]
        public string Comment { get; set; }

        [DataMember]
        public int Magic { get; set; }

        [DataMember]
        public decimal? Commission { get; set; }

        [DataMember]
        public decimal? AgentCommision { get; set; }

        [DataMember]
        public decimal? Swap { get; set; }

        [DataMember]
        public DateTime? Expired { get; set; }

        [DataMember]
        public decimal? ClosePrice { get; set; }

        [DataMember]
        public decimal? MarginRate { get; set; }

        [DataMember]
        public string OrderUserTag { get; set; }

        [DataMember]
        public string OrderManagerTag { get; set; }

        [DataMember]
        public int Version { get; set; }

        [DataMember]
        public OrderExecutionOptions Options { get; set; }

        /// <summary>
        /// A shallow copy of every member, extension data included.
        /// </summary>
        public Order Clone()
        {
            // Value members are copied. Strings and the ExtensionDataObject are shared with the
            // original; strings cannot change, but the extension data object is the same instance.
            return (Order)MemberwiseClone();
        }

        /// <summary>
        /// Virtual, so a derived contract can replace how extension data is stored.
        /// </summary>
        public virtual ExtensionDataObject ExtensionData
        {
            get { return theData; }
            set { theData = value; }
        }
    }
}
