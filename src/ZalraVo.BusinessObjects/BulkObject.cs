/*
 * Wraps a bulk payload together with a tag naming its kind, so a receiver can cast Bulk according
 * to Type. The typed constructors pair account and order snapshots with their tags. The general
 * constructor stores any pairing as given.
 */
using System;
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects.Requests;

namespace ZalraVo.BusinessObjects
{
    [Serializable]
    [DataContract]
    public class BulkObject : IExtensibleDataObject
    {
        /// <summary>
        /// Readonly: set only in a constructor, and each constructor sets both Type and Bulk.
        /// </summary>
        [DataMember]
        public readonly BulkType Type;

        [DataMember]
        public readonly object Bulk;

        public BulkObject(BulkType type, object bulkObject)
        {
			this.Type = type;
			this.Bulk = bulkObject;
        }

        public BulkObject(AccountSnapshot accounts)
        {
			this.Type = BulkType.BulkAccounts;
			this.Bulk = accounts;
        }

        public BulkObject(OrderSnapshot orders)
        {
			this.Type = BulkType.BulkOrders;
			this.Bulk = orders;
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
