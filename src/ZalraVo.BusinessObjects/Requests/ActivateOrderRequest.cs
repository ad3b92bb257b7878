/*
 * A trade request that activates an order by id, with an activation type and optional price and
 * amount as plain decimals. It also carries optional new tags for the order and its position.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class ActivateOrderRequest : TradeRequest
    {
        [DataMember]
        public Int64 OrderId { get; set; }

        [DataMember]
        public ActivationTypes Activation { get; set; }

        [DataMember]
        public decimal? Price { get; set; }

        [DataMember]
        public decimal? Amount { get; set; }

        [DataMember]
        public string NewOrderTag { get; set; }

        [DataMember]
        public string NewPoistionTag { get; set; }

        /// <summary>
        /// NewOrderTag and NewPoistionTag are not set here and stay null.
        /// </summary>
        public static ActivateOrderRequest Create(long OrderId, ActivationTypes Activation, decimal? Price, decimal? Amount) =>
            new ActivateOrderRequest{ OrderId = OrderId, Activation = Activation, Price = Price, Amount = Amount };
    }
}
