/*
 * Holds one symbol's net position as a data contract: its side, amount, average price and
 * accumulated swap. Clone works through the copy constructor, so every copy loses any extension
 * data that came with the original.
 */
namespace ZalraVo.BusinessObjects
{
    using System;
    using System.Runtime.Serialization;
    using ZalraVo.Common.Business;

    [DataContract]
    public class NetPosition : IExtensibleDataObject
    {
        /// <summary>
        /// Stores data-contract members that arrived with no matching property, so they can be
        /// written out again. It has no DataMember, so it is not itself a contract member.
        /// </summary>
        [NonSerialized]
        private ExtensionDataObject theData;

        #region Constructor

        public NetPosition()
        {
        }

        /// <summary>
        /// Copies Symbol, Side, Amount, AveragePrice and Swap from origin. Extension data is not copied.
        /// A null origin throws NullReferenceException.
        /// </summary>
        public NetPosition(NetPosition origin)
        {
            Symbol = origin.Symbol;
            Side = origin.Side;
            Amount = origin.Amount;
            AveragePrice = origin.AveragePrice;
            Swap = origin.Swap;
        }

        #endregion

        #region Properties

        [DataMember]
        public string Symbol { get; set; }

        [DataMember]
        public OrderSides Side { get; set; }

        [DataMember]
        public decimal Amount { get; set; }

        [DataMember]
        public decimal AveragePrice { get; set; }

        [DataMember]
        public decimal Swap { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The copy shares the Symbol string with the original, which is harmless because strings
        /// are immutable. Its ExtensionData starts as null.
        /// </summary>
        public NetPosition Clone()
        {
            return new NetPosition(this);
        }

        public virtual ExtensionDataObject ExtensionData
        {
            get { return theData; }
            set { theData = value; }
        }

        #endregion
    }
}
