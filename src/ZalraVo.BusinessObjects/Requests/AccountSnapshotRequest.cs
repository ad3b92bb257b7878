/*
 * AccountSnapshotRequest is a manager range request that sends a BulkObjectVersion per long
 * account key. AccountSnapshot groups accounts into new and modified AccountInfo maps plus a set
 * of unchanged keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class AccountSnapshotRequest : ManagerRangeRequest
    {
        [DataMember]
        public Dictionary<long, BulkObjectVersion> AccountsVersions { get; set; }
    }

    [Serializable]
    [DataContract]
    public class AccountSnapshot : IExtensibleDataObject
    {
        #region IExtensibleDataObject

        [NonSerialized]
        private ExtensionDataObject theData;

        public virtual ExtensionDataObject ExtensionData
        {
            get { return theData; }
            set { theData = value; }
        }

        #endregion

        [DataMember]
        public Dictionary<long, AccountInfo> NewAccounts { get; set; }
        [DataMember]
        public Dictionary<long, AccountInfo> ModifiedAccounts { get; set; }
        [DataMember]
        public HashSet<long> UnchangedAccounts { get; set; }

        /// <summary>
        /// Only construction fills these collections. DataContractSerializer skips constructors, so
        /// after deserialization each collection holds whatever the message carried.
        /// </summary>
        public AccountSnapshot()
        {
            NewAccounts = new Dictionary<long, AccountInfo>();
            ModifiedAccounts = new Dictionary<long, AccountInfo>();
            UnchangedAccounts = new HashSet<long>();
        }

        /// <summary>
        /// Returns a new list ordered by AccountId; later changes to NewAccounts do not affect it.
        /// </summary>
        public List<AccountInfo> GetNewAccounts()
        {
            return NewAccounts.Values.OrderBy(v => v.AccountId).ToList();
        }
    }
}
