/*
 * Sorts orders into new and modified dictionaries keyed by order id, plus a set holding only the
 * ids of unchanged orders. The constructor creates all three collections empty. A serializer that
 * skips constructors, or a caller using the public setters, can still leave them null.
 */
namespace ZalraVo.BusinessObjects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    [Serializable, DataContract]
    public class OrderSnapshot : IExtensibleDataObject
    {
        #region Members

        [NonSerialized]
        private ExtensionDataObject theData;

        #endregion

        public OrderSnapshot()
        {
            NewOrders = new Dictionary<long, Order>();
            ModifiedOrders = new Dictionary<long, Order>();
            UnchangedOrders = new HashSet<long>();
        }

        #region IExtensibleDataObject Members

        public virtual ExtensionDataObject ExtensionData
        {
            get
            {
                return this.theData;
            }

            set
            {
                this.theData = value;
            }
        }

        #endregion

        [DataMember]
        public Dictionary<long, Order> NewOrders { get; set; }

        [DataMember]
        public Dictionary<long, Order> ModifiedOrders { get; set; }

        [DataMember]
        public HashSet<long> UnchangedOrders { get; set; }

        public List<Order> GetNewOrders()
        {
            // The sort uses each order's OrderId, not the dictionary key. If the new orders have
            // ids 7, 3 and 5, the list comes back as 3, 5, 7. The call throws if NewOrders is
            // null.
            return NewOrders.Values.OrderBy(v => v.OrderId).ToList();
        }
    }
}
