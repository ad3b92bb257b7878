/*
 * Collects configuration changes in one list per kind, each entry pairing a PumpingTransactionType
 * with the changed item, plus a version number that starts at -1 and is reset to -1. Clear empties
 * every list in place, so outside references to the lists stay valid. Clone builds a filtered copy
 * for one manager: it keeps an entry only when the given ManagerRights let that manager see it,
 * and it copies each kept item through the item's own Clone. A null rights argument copies every
 * entry.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Configuration
{
    [DataContract]
    public class ConfigurationChangeSet : IExtensibleDataObject
    {
        /// <summary>
        /// Is -1 after construction or Clear. Clone copies it without filtering, so a filtered copy
        /// keeps the source version even when entries were dropped.
        /// </summary>
        [DataMember]
        public int Version;

        /// <summary>
        /// Entries stay in the order they were added. Nothing here removes duplicates, so one item
        /// can appear more than once under different transaction types.
        /// </summary>
        [DataMember]
        public List<KeyValuePair<PumpingTransactionType, ManagerRightsInfo>> ManagerRights;

        [DataMember]
        public List<KeyValuePair<PumpingTransactionType, ManagerRightsGroupInfo>> ManagerGroupRights;
        
        [DataMember]
        public List<KeyValuePair<PumpingTransactionType, ManagerRightsSecurityInfo>> ManagerSecurityRights;

        [DataMember]
        public List<KeyValuePair<PumpingTransactionType, FeedSource>> FeedSources;

        [DataMember]
        public List<KeyValuePair<PumpingTransactionType, CurrencyInfo>> Currencies;

        [DataMember]
        public List<KeyValuePair<PumpingTransactionType, SymbolSecurity>> SymbolSecurities;

        [DataMember]
        public List<KeyValuePair<PumpingTransactionType, SymbolInfo>> Symbols;

        [DataMember]
        public List<KeyValuePair<PumpingTransactionType, GroupInfo>> Groups;

        [DataMember]
        public List<KeyValuePair<PumpingTransactionType, GroupSecurity>> GroupSecurities;

        /// <summary>
        /// Allocates every list so that callers and Clone can add entries without null checks.
        /// DataContractSerializer does not run constructors, so a deserialized instance gets its
        /// lists only from the data.
        /// </summary>
        public ConfigurationChangeSet()
        {
            Version = -1;
            ManagerRights = new List<KeyValuePair<PumpingTransactionType, ManagerRightsInfo>>();
            ManagerGroupRights = new List<KeyValuePair<PumpingTransactionType, ManagerRightsGroupInfo>>();
            ManagerSecurityRights = new List<KeyValuePair<PumpingTransactionType, ManagerRightsSecurityInfo>>();
            FeedSources = new List<KeyValuePair<PumpingTransactionType, FeedSource>>();
            Currencies = new List<KeyValuePair<PumpingTransactionType, CurrencyInfo>>();
            SymbolSecurities = new List<KeyValuePair<PumpingTransactionType, SymbolSecurity>>();
            Symbols = new List<KeyValuePair<PumpingTransactionType, SymbolInfo>>();
            Groups = new List<KeyValuePair<PumpingTransactionType, GroupInfo>>();
            GroupSecurities = new List<KeyValuePair<PumpingTransactionType, GroupSecurity>>();
        }

        /// <summary>
        /// Empties the existing list objects instead of replacing them; Version goes back to -1 as
        /// after construction.
        /// </summary>
        public void Clear()
        {
            Version = -1;
            ManagerRights.Clear();
            ManagerGroupRights.Clear();
            ManagerSecurityRights.Clear();
            FeedSources.Clear();
            Currencies.Clear();
            SymbolSecurities.Clear();
            Symbols.Clear();
            Groups.Clear();
            GroupSecurities.Clear();
        }

        /// <summary>
        /// With null rights every entry passes. Otherwise each kind has its own test.
        /// Manager-rights entries pass for admins or when the entry's manager id matches rights.Id;
        /// for example, with rights.Id 7 a non-admin keeps only entries whose id is 7. Feed sources
        /// need admin. Currencies need CheckSeeCommonConfig. Symbols, symbol securities and groups
        /// are checked by name.
        /// </summary>
        public ConfigurationChangeSet Clone(ManagerRights rights)
        {
            ConfigurationChangeSet clone = new ConfigurationChangeSet();
            clone.Version = Version;

            foreach (KeyValuePair<PumpingTransactionType, ManagerRightsInfo> Item in ManagerRights)
            {
                // The rights checks run once for each entry. Here rights.Id is compared with
                // Item.Value.Id, but in the next two lists it is compared with ManagerId.
                if (rights == null || rights.CheckAdmin() || rights.Id == Item.Value.Id)
                {
                    clone.ManagerRights.Add(new KeyValuePair<PumpingTransactionType, ManagerRightsInfo>(Item.Key, Item.Value.Clone()));
                }
            }

            foreach (KeyValuePair<PumpingTransactionType, ManagerRightsGroupInfo> Item in ManagerGroupRights)
            {
                if (rights == null || rights.CheckAdmin() || rights.Id == Item.Value.ManagerId)
                {
                    clone.ManagerGroupRights.Add(new KeyValuePair<PumpingTransactionType, ManagerRightsGroupInfo>(Item.Key, Item.Value.Clone()));
                }
            }

            foreach (KeyValuePair<PumpingTransactionType, ManagerRightsSecurityInfo> Item in ManagerSecurityRights)
            {
                if (rights == null || rights.CheckAdmin() || rights.Id == Item.Value.ManagerId)
                {
                    clone.ManagerSecurityRights.Add(new KeyValuePair<PumpingTransactionType, ManagerRightsSecurityInfo>(Item.Key, Item.Value.Clone()));
                }
            }

            foreach (KeyValuePair<PumpingTransactionType, FeedSource> Item in FeedSources)
            {
                if (rights == null || rights.CheckAdmin())
                {
                    clone.FeedSources.Add(new KeyValuePair<PumpingTransactionType, FeedSource>(Item.Key, Item.Value.Clone()));
                }
            }

            foreach (KeyValuePair<PumpingTransactionType, CurrencyInfo> Item in Currencies)
            {
                if (rights == null || rights.CheckSeeCommonConfig())
                {
                    clone.Currencies.Add(new KeyValuePair<PumpingTransactionType, CurrencyInfo>(Item.Key, Item.Value.Clone()));
                }
            }

            foreach (KeyValuePair<PumpingTransactionType, SymbolSecurity> Item in SymbolSecurities)
            {
                if (rights == null || rights.CheckSeeSymbolSecurity(Item.Value.Name))
                {
                    clone.SymbolSecurities.Add(new KeyValuePair<PumpingTransactionType, SymbolSecurity>(Item.Key, Item.Value.Clone()));
                }
            }

            foreach (KeyValuePair<PumpingTransactionType, SymbolInfo> Item in Symbols)
            {
                if (rights == null || rights.CheckSeeSymbol(Item.Value.Symbol))
                {
                    clone.Symbols.Add(new KeyValuePair<PumpingTransactionType, SymbolInfo>(Item.Key, Item.Value.Clone()));
                }
            }

            foreach (KeyValuePair<PumpingTransactionType, GroupInfo> Item in Groups)
            {
                if (rights == null || rights.CheckSeeGroup(Item.Value.Name))
                {
                    clone.Groups.Add(new KeyValuePair<PumpingTransactionType, GroupInfo>(Item.Key, Item.Value.Clone()));
                }
            }

            foreach (KeyValuePair<PumpingTransactionType, GroupSecurity> Item in GroupSecurities)
            {
                // A group-security link needs both sides to be visible: rights that can see the
                // group but not the security drop the entry.
                if (rights == null || (rights.CheckSeeGroup(Item.Value.Group) && rights.CheckSeeSymbolSecurity(Item.Value.Security)))
                {
                    clone.GroupSecurities.Add(new KeyValuePair<PumpingTransactionType, GroupSecurity>(Item.Key, Item.Value.Clone()));
                }
            }

            // The lists hold the values returned by each item's Clone, not the source references.
            return clone;
        }

        [System.NonSerialized]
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
