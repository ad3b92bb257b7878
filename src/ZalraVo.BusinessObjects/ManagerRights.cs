/*
 * Holds one manager's permissions: flags for server-wide actions, plus permission objects for
 * groups, securities and symbols kept in id→name and name→object dictionary pairs. Check methods
 * take the read lock and look up the right object; an unknown name yields an all-false object.
 * They grant access when the manager is an administrator or when every flag in a see-then-act
 * chain is set. Add, update, rename and remove methods take the write lock and edit both
 * dictionaries of a pair. AddSymbol and UpdateSymbol store the security's own object under the
 * symbol name. Flags are packed to integer masks by RightsToInt and RightsExToInt and unpacked by
 * UpdateManagerSecurity, using the same bit positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Threading;

namespace ZalraVo.BusinessObjects
{
    /// <summary>
    /// The data members are the six dictionaries and the flag properties. The lock is not one, so a
    /// deserialized instance gets no lock from the stream and needs InitializeLock.
    /// </summary>
    [DataContract]
    public class ManagerRights : IExtensibleDataObject
    {
        /// <summary>
        /// Guards the flags and all six dictionaries. Checks and getters take the read lock, and
        /// the add, update, rename and remove methods take the write lock.
        /// </summary>
        ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        /// <summary>
        /// Group id to group name. Update and rename use it to find the name-keyed entry for an id.
        /// </summary>
        [DataMember]
        Dictionary<short, string> _groupsById = new Dictionary<short, string>();
        /// <summary>
        /// Group name to its permission object; every group-based Check method reads this map. A
        /// name missing here means no group rights for a non-administrator.
        /// </summary>
        [DataMember]
        Dictionary<string, ManagerRightsGroup> _groupsByName = new Dictionary<string, ManagerRightsGroup>();

        /// <summary>
        /// Security id to security name, paired with _securitiesByName the same way the group maps
        /// are paired.
        /// </summary>
        [DataMember]
        Dictionary<short, string> _securitiesById = new Dictionary<short,string>();
        /// <summary>
        /// Security name to its permission object. AddSymbol and UpdateSymbol look a security up
        /// here by name before they store a symbol.
        /// </summary>
        [DataMember]
        Dictionary<string, ManagerRightsSecurity> _securitiesByName = new Dictionary<string, ManagerRightsSecurity>();

        /// <summary>
        /// Symbol id to symbol name. UpdateSymbol and RemoveSymbol use it to see whether the id is
        /// known.
        /// </summary>
        [DataMember]
        Dictionary<short, string> _symbolsById = new Dictionary<short, string>();
        /// <summary>
        /// Symbol name to the permission object of its security. Symbols have no rights type of
        /// their own, so symbol checks read security flags.
        /// </summary>
        [DataMember]
        Dictionary<string, ManagerRightsSecurity> _symbolsByName = new Dictionary<string, ManagerRightsSecurity>();

        [DataMember, Description("Id")]
        public short Id { get; set; }

        /// <summary>
        /// When true, every Check method returns true without looking at any other flag or map.
        /// </summary>
        [DataMember, Description("Have full Administrator's Rights")]
        public bool IsAdministrator { get; set; } // Administrator

        [DataMember, Description("Allow work in Pumping mode")]
        public bool IsPumping { get; set; } // Pumping

        [DataMember, Description("Allow Dealing")]
        public bool IsDealer { get; set; } // Dealing

        [DataMember, Description("Allow to see common server's config")]
        public bool SeeCommonConfig { get; set; } // Trading server settings view

        [DataMember, Description("Allow to modify common server's config")]
        public bool ModifyCommonConfig { get; set; } // Trading server settings change

        [DataMember, Description("Allow to see email's config")]
        public bool SeeEmailConfig { get; set; } // EMail settings view

        [DataMember, Description("Allow to modify email's config")]
        public bool ModifyEmailConfig { get; set; } // EMail settings change

        [DataMember, Description("Allow to send emails")]
        public bool SendEmail { get; set; } // Email sending

        [DataMember, Description("Allow to send emals")]
        public bool SeeSMSConfig { get; set; } // SMS settings view

        [DataMember, Description("Allow to modify SMS's config")]
        public bool ModifySMSConfig { get; set; } // SMS settings change

        [DataMember, Description("Allow to send SMSes")]
        public bool SendSMS { get; set; } // SMS sending

        [DataMember, Description("Allow to see Monitoring Events")]
        public bool SeeMonitoringEvents { get; set; } // Monitoring events view

        [DataMember, Description("Allow to see States for Monitoring Events")]
        public bool SeeMonitoringStates { get; set; } // Monitoring states view

        [DataMember, Description("Allow to create new Symbol's Security")]
        public bool CreateSymbolSecurities { get; set; } // creating symbol security

        [DataMember, Description("Allow to create user's Group")]
        public bool CreateGroups { get; set; } // creating groups

        [DataMember, Description("Allow access to Journal")]
        public bool SeeJournal { get; set; } // see journal

        [DataMember, Description("Allow to activate Rollover")]
        public bool PerformRollover { get; set; } // perform rollover

        [DataMember, Description("Allow to drop user's or manager's Sessions")]
        public bool DropSessions { get; set; } // drop session

        /// <summary>
        /// -1 has all 32 bits set, so passing it to UpdateManagerSecurity as rights turns on every
        /// flag read from that mask.
        /// </summary>
        public static int GetFullAccessRights()
        {
            return -1;
        }

        public static long GetFullAccessRightsEx()
        {
            return 21L;
        }

        /// <summary>
        /// Unlike the other checks, only the administrator flag is read here.
        /// </summary>
        public bool CheckAdmin()
        {
            try
            {
                _lock.EnterReadLock();
                return IsAdministrator;
            }
            finally { _lock.ExitReadLock(); }
        }

        /// <summary>
        /// Every Check method has this shape: enter the read lock, compute the result from the
        /// flags, and release the lock in finally so an exception cannot leave it held.
        /// </summary>
        public bool CheckPumping()
        {
            try
            {
                _lock.EnterReadLock();
                return IsAdministrator || IsPumping;
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckDealer()
        {
            try
            {
                _lock.EnterReadLock();
                return IsAdministrator || IsDealer;
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckSeeCommonConfig()
        {
            try
            {
                _lock.EnterReadLock();
                return IsAdministrator || SeeCommonConfig;
            }
            finally { _lock.ExitReadLock(); }
        }

        /// <summary>
        /// Modify rights depend on the matching see flag. For example, SeeCommonConfig false with
        /// ModifyCommonConfig true gives false for a non-administrator.
        /// </summary>
        public bool CheckModifyCommonConfig()
        {
            try
            {
                _lock.EnterReadLock();
                return IsAdministrator || (SeeCommonConfig && ModifyCommonConfig);
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckSeeEmailConfig()
        {
            try
            {
                _lock.EnterReadLock();
                return IsAdministrator || SeeEmailConfig;
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckModifyEmailConfig()
        {
            try
            {
                _lock.EnterReadLock();
                return IsAdministrator || (SeeEmailConfig && ModifyEmailConfig);
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckSendEmail()
        {
            try
            {
                _lock.EnterReadLock();
                return IsAdministrator || SendEmail;
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckSeeSMSConfig()
        {
            try
            {
                _lock.EnterReadLock();
                return IsAdministrator || SeeSMSConfig;
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckModifySMSConfig()
        {
            try
            {
                _lock.EnterReadLock();
                return IsAdministrator || (SeeSMSConfig && ModifySMSConfig);
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckSendSMS()
        {
            try
            {
                _lock.EnterReadLock();
                return IsAdministrator || SendSMS;
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckSeeMonitoringEvents()
        {
            try
            {
                _lock.EnterReadLock();
                return IsAdministrator || SeeMonitoringEvents;
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckSeeMonitoringStates()
        {
            try
            {
                _lock.EnterReadLock();
                return IsAdministrator || SeeMonitoringStates;
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckCreateSymbolSecurities()
        {
            try
            {
                _lock.EnterReadLock();
                return IsAdministrator || CreateSymbolSecurities;
            }
            finally { _lock.ExitReadLock(); }
        }

        /// <summary>
        /// The security is looked up by name. An unknown name returns a new all-false object, so a
        /// non-administrator gets false.
        /// </summary>
        public bool CheckSeeSymbolSecurity(string security)
        {
            try
            {
                _lock.EnterReadLock();
                var sr = GetSecurityPermissionsInternal(security);
                return IsAdministrator || (sr.SeeSymbolSecurity);
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckModifySymbolSecurity(string security)
        {
            try
            {
                _lock.EnterReadLock();
                var sr = GetSecurityPermissionsInternal(security);
                return IsAdministrator || (sr.SeeSymbolSecurity && sr.ModifySymbolSecurity);
            }
            finally { _lock.ExitReadLock(); }
        }

        /// <summary>
        /// Needs see-security, see-symbols and create-symbols; ModifySymbolSecurity is not part of
        /// this chain.
        /// </summary>
        public bool CheckCreateSymbol(string security)
        {
            try
            {
                _lock.EnterReadLock();
                var sr = GetSecurityPermissionsInternal(security);
                return IsAdministrator || (sr.SeeSymbolSecurity && sr.SeeSymbols && sr.CreateSymbols);
            }
            finally { _lock.ExitReadLock(); }
        }

        /// <summary>
        /// The symbol name maps to its security's permission object, so these symbol checks read
        /// the security's flags.
        /// </summary>
        public bool CheckSeeSymbol(string symbol)
        {
            try
            {
                _lock.EnterReadLock();
                var sr = GetSymbolPermissionsInternal(symbol);
                return IsAdministrator || (sr.SeeSymbolSecurity && sr.SeeSymbols);
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckModifySymbol(string symbol)
        {
            try
            {
                _lock.EnterReadLock();
                var sr = GetSymbolPermissionsInternal(symbol);
                return IsAdministrator || (sr.SeeSymbolSecurity && sr.SeeSymbols && sr.ModifySymbols);
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckSeeSymbolTicks(string symbol)
        {
            try
            {
                _lock.EnterReadLock();
                var sr = GetSymbolPermissionsInternal(symbol);
                return IsAdministrator || (sr.SeeSymbolSecurity && sr.SeeSymbols && sr.SeeSymbolTicks);
            }
            finally { _lock.ExitReadLock(); }
        }

        /// <summary>
        /// Longest symbol chain: all four flags must be true. One false flag, such as
        /// SeeSymbolTicks, denies a non-administrator even if SendSymbolTicks is set.
        /// </summary>
        public bool CheckSendSymbolTicks(string symbol)
        {
            try
            {
                _lock.EnterReadLock();
                var sr = GetSymbolPermissionsInternal(symbol);
                return IsAdministrator || (sr.SeeSymbolSecurity && sr.SeeSymbols && sr.SeeSymbolTicks && sr.SendSymbolTicks);
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckCreateGroups()
        {
            try
            {
                _lock.EnterReadLock();
                return IsAdministrator || CreateGroups;
            }
            finally { _lock.ExitReadLock(); }
        }

        /// <summary>
        /// Group name lookup. An unknown group yields a default object with SeeGroup false, so the
        /// result is false unless the manager is an administrator.
        /// </summary>
        public bool CheckSeeGroup(string group)
        {
            try
            {
                _lock.EnterReadLock();
                var gr = GetGroupPermissionsInternal(group);
                return IsAdministrator || (gr.SeeGroup);
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckModifyGroup(string group)
        {
            try
            {
                _lock.EnterReadLock();
                var gr = GetGroupPermissionsInternal(group);
                return IsAdministrator || (gr.SeeGroup && gr.ModifyGroup);
            }
            finally { _lock.ExitReadLock(); }
        }

        /// <summary>
        /// The argument is the name of the group that holds the account; the rights come from that
        /// group's object.
        /// </summary>
        public bool CheckSeeAccount(string group)
        {
            try
            {
                _lock.EnterReadLock();
                var gr = GetGroupPermissionsInternal(group);
                return IsAdministrator || (gr.SeeGroup && gr.SeeAccounts);
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckModifyAccount(string group)
        {
            try
            {
                _lock.EnterReadLock();
                var gr = GetGroupPermissionsInternal(group);
                return IsAdministrator || (gr.SeeGroup && gr.SeeAccounts && gr.ModifyAccounts);
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckCreateAccount(string group)
        {
            try
            {
                _lock.EnterReadLock();
                var gr = GetGroupPermissionsInternal(group);
                return IsAdministrator || (gr.SeeGroup && gr.SeeAccounts && gr.CreateAccounts);
            }
            finally { _lock.ExitReadLock(); }
        }

        /// <summary>
        /// Balance and credit need see-group and see-accounts, but not ModifyAccounts.
        /// </summary>
        public bool CheckBalanceAccount(string group)
        {
            try
            {
                _lock.EnterReadLock();
                var gr = GetGroupPermissionsInternal(group);
                return IsAdministrator || (gr.SeeGroup && gr.SeeAccounts && gr.BalanceAccounts);
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckCreditAccount(string group)
        {
            try
            {
                _lock.EnterReadLock();
                var gr = GetGroupPermissionsInternal(group);
                return IsAdministrator || (gr.SeeGroup && gr.SeeAccounts && gr.CreditAccounts);
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckSeeOrder(string group)
        {
            try
            {
                _lock.EnterReadLock();
                var gr = GetGroupPermissionsInternal(group);
                return IsAdministrator || (gr.SeeGroup && gr.SeeAccounts && gr.SeeOrders);
            }
            finally { _lock.ExitReadLock(); }
        }

        /// <summary>
        /// Order rights need see-group, see-accounts and see-orders before the modify or create
        /// flag counts.
        /// </summary>
        public bool CheckModifyOrder(string group)
        {
            try
            {
                _lock.EnterReadLock();
                var gr = GetGroupPermissionsInternal(group);
                return IsAdministrator || (gr.SeeGroup && gr.SeeAccounts && gr.SeeOrders && gr.ModifyOrders);
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckCreateOrder(string group)
        {
            try
            {
                _lock.EnterReadLock();
                var gr = GetGroupPermissionsInternal(group);
                return IsAdministrator || (gr.SeeGroup && gr.SeeAccounts && gr.SeeOrders && gr.CreateOrders);
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckSeeJournal()
        {
            try
            {
                _lock.EnterReadLock();
                return IsAdministrator || SeeJournal;
            }
            finally { _lock.ExitReadLock(); }
        }

        /// <summary>
        /// Unlike the account and order checks, only SeeTradeHistory is read; SeeGroup is not
        /// required here.
        /// </summary>
        public bool CheckSeeTradeHistory(string group)
        {
            try
            {
                _lock.EnterReadLock();
                var gr = GetGroupPermissionsInternal(group);
                return IsAdministrator || (gr.SeeTradeHistory);
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckPerformRollover()
        {
            try
            {
                _lock.EnterReadLock();
                return IsAdministrator || PerformRollover;
            }
            finally { _lock.ExitReadLock(); }
        }

        public bool CheckDropSessions()
        {
            try
            {
                _lock.EnterReadLock();
                return IsAdministrator || DropSessions;
            }
            finally { _lock.ExitReadLock(); }
        }

        /// <summary>
        /// Packs the server-wide flags into a mask using the same bits UpdateManagerSecurity reads.
        /// For example, administrator plus dealer gives 1|4 = 5. The mask is built as uint and cast
        /// to int at the end.
        /// </summary>
        public int RightsToInt()
        {
            uint res = 0;
            res |= (IsAdministrator ? (uint)1 : 0); // Administrator
            res |= (IsPumping ? (uint)2 : 0); // Pumping
            res |= (IsDealer ? (uint)4 : 0); // Dealing
            res |= (SeeCommonConfig ? (uint)8 : 0); // Trading server settings view
            res |= (ModifyCommonConfig ? (uint)16 : 0); // Trading server settings change
            res |= (SeeEmailConfig ? (uint)32 : 0); // EMail settings view
            res |= (ModifyEmailConfig ? (uint)64 : 0); // EMail settings change
            res |= (SendEmail ? (uint)128 : 0); // Email sending
            res |= (SeeSMSConfig ? (uint)256 : 0); // SMS settings view
            res |= (ModifySMSConfig ? (uint)512 : 0); // SMS settings change
            res |= (SendSMS ? (uint)1024 : 0); // SMS sending
            res |= (SeeMonitoringEvents ? (uint)2048 : 0); // Monitoring events view
            res |= (SeeMonitoringStates ? (uint)4096 : 0); // Monitoring states view
            res |= (CreateSymbolSecurities ? (uint)32768 : 0); // creating symbol security
            // 1 << 23 is 8388608; this is the highest bit packed here.
            res |= (CreateGroups ? (uint)(1 << 23) : 0); // creating groups
            return (int)res;
        }

        /// <summary>
        /// Packs the extra flags: SeeJournal 1, PerformRollover 4, DropSessions 8. For example, all
        /// three set gives 13.
        /// </summary>
        public long RightsExToInt()
        {
            ulong res = 0;
            res |= (SeeJournal ? (uint)1 : 0); // see journal
            res |= (PerformRollover ? (uint)4 : 0); // perform rollover
            res |= (DropSessions ? (uint)8 : 0); // drop session
            return (long)res;
        }

        /// <summary>
        /// Joins the names of the visible groups with commas, in the dictionary's enumeration
        /// order. An administrator sees every group. No visible group gives an empty string.
        /// </summary>
        public string GetVisibleGroupsString()
        {
            try
            {
                _lock.EnterReadLock();
                return string.Join(",", _groupsByName.Values.Where(g => IsAdministrator || g.SeeGroup).Select(g => g.GroupName));
            }
            finally { _lock.ExitReadLock(); }
        }

        /// <summary>
        /// Returns the stored object itself when the group is known, so callers share it with later
        /// checks. Otherwise it returns a fresh all-false object that is not stored.
        /// </summary>
        public ManagerRightsGroup GetGroupPermissions(string group)
        {
            try
            {
                _lock.EnterReadLock();
                return GetGroupPermissionsInternal(group);
            }
            finally { _lock.ExitReadLock(); }
        }

        /// <summary>
        /// Takes no lock because callers already hold the read lock, and a ReaderWriterLockSlim
        /// created with the default policy does not let a thread enter its read lock twice.
        /// </summary>
        ManagerRightsGroup GetGroupPermissionsInternal(string group)
        {
            ManagerRightsGroup result;
            if (_groupsByName != null && _groupsByName.TryGetValue(group, out result))
                return result;
            return new ManagerRightsGroup();
        }

        public ManagerRightsSecurity GetSecurityPermissions(string security)
        {
            try
            {
                _lock.EnterReadLock();
                return GetSecurityPermissionsInternal(security);
            }
            finally { _lock.ExitReadLock(); }
        }

        /// <summary>
        /// Same lookup as for groups, but on the security map; an unknown security yields a fresh
        /// all-false object.
        /// </summary>
        ManagerRightsSecurity GetSecurityPermissionsInternal(string security)
        {
            ManagerRightsSecurity symb;
            if (_securitiesByName.TryGetValue(security, out symb))
                return symb;
            return new ManagerRightsSecurity();
        }

        public ManagerRightsSecurity GetSymbolPermissions(string symbol)
        {
            try
            {
                _lock.EnterReadLock();
                return GetSymbolPermissionsInternal(symbol);
            }
            finally { _lock.ExitReadLock(); }
        }

        /// <summary>
        /// Symbol lookup. The result is normally the permission object of the symbol's security, or
        /// a fresh all-false object if the name is unknown.
        /// </summary>
        ManagerRightsSecurity GetSymbolPermissionsInternal(string symbol)
        {
            ManagerRightsSecurity symb;
            if (_symbolsByName != null && _symbolsByName.TryGetValue(symbol, out symb))
                return symb;
            return new ManagerRightsSecurity();
        }

        /// <summary>
        /// Replaces all six maps with copies of the given ones. Clearing first means nothing from
        /// the previous state is kept. This method takes no lock of its own; Clone calls it on a
        /// new instance while holding the source's read lock.
        /// </summary>
        public void InitializeSymbolsAndGroupsPerms(Dictionary<short, string> grId, Dictionary<string, ManagerRightsGroup> grName,
            Dictionary<short, string> secById, Dictionary<string, ManagerRightsSecurity> secByName,
            Dictionary<short, string> symById, Dictionary<string, ManagerRightsSecurity> symByName)
        {
            _groupsById.Clear();
            _groupsByName.Clear();
            _securitiesById.Clear();
            _securitiesByName.Clear();
            _symbolsById.Clear();
            _symbolsByName.Clear();
            foreach (var gr in grId)
            {
                _groupsById.Add(gr.Key, gr.Value);
            }
            foreach (var gr in grName)
            {
                // Each permission object is cloned, so the two managers can change their entries
                // independently.
                _groupsByName.Add(gr.Key, gr.Value.Clone());
            }
            foreach (var sec in secById)
            {
                _securitiesById.Add(sec.Key, sec.Value);
            }
            foreach (var sec in secByName)
            {
                _securitiesByName.Add(sec.Key, sec.Value.Clone());
            }
            foreach (var sym in symById)
            {
                _symbolsById.Add(sym.Key, sym.Value);
            }
            foreach (var sym in symByName)
            {
                // Symbols are cloned apart from their securities, so after this call a symbol
                // entry no longer shares its object with the security entry.
                _symbolsByName.Add(sym.Key, sym.Value.Clone());
            }
        }

        /// <summary>
        /// The list is new, but its elements are the stored objects, so changing them changes later
        /// check results.
        /// </summary>
        public List<ManagerRightsGroup> GetGroupsRights()
        {
            try
            {
                _lock.EnterReadLock();
                return _groupsByName.Values.ToList();
            }
            finally { _lock.ExitReadLock(); }
        }

        public List<ManagerRightsSecurity> GetSecuritiesRights()
        {
            try
            {
                _lock.EnterReadLock();
                return _securitiesByName.Values.ToList();
            }
            finally { _lock.ExitReadLock(); }
        }

        /// <summary>
        /// Decodes both masks under the write lock, with the bits RightsToInt and RightsExToInt
        /// use. For example, rights 13 sets IsAdministrator, IsDealer and SeeCommonConfig and
        /// clears all the others. rightsEx 5 sets SeeJournal and PerformRollover.
        /// </summary>
        public void UpdateManagerSecurity(short id, int rights, long rightsEx)
        {
            try
            {
                _lock.EnterWriteLock();
                Id = id;
                IsAdministrator = (rights & 1) != 0; // Administrator
                IsPumping = (rights & 2) != 0; // Pumping
                IsDealer = (rights & 4) != 0; // Dealing
                SeeCommonConfig = (rights & 8) != 0; // Trading server settings view
                ModifyCommonConfig = (rights & 16) != 0; // Trading server settings change
                SeeEmailConfig = (rights & 32) != 0; // EMail settings view
                ModifyEmailConfig = (rights & 64) != 0; // EMail settings change
                SendEmail = (rights & 128) != 0; // Email sending
                SeeSMSConfig = (rights & 256) != 0; // SMS settings view
                ModifySMSConfig = (rights & 512) != 0; // SMS settings change
                SendSMS = (rights & 1024) != 0; // SMS sending
                SeeMonitoringEvents = (rights & 2048) != 0; // Monitoring events view
                SeeMonitoringStates = (rights & 4096) != 0; // Monitoring states view
                CreateSymbolSecurities = (rights & 32768) != 0; // creating symbol security
                CreateGroups = (rights & (1 << 23)) != 0; // creating groups
                // The extra flags come from a separate long mask with their own bit numbering,
                // starting again at 1.
                SeeJournal = (rightsEx & 1) != 0; // see journal
                PerformRollover = (rightsEx & 4) != 0; // perform rollover
                DropSessions = (rightsEx & 8) != 0; // drop session
            }
            finally { _lock.ExitWriteLock(); }
        }

        /// <summary>
        /// A known id returns without change. The permission object is built by
        /// ManagerRightsGroup.Create, which always sets SeeGroup.
        /// </summary>
        public void AddGroupSecurity(short id, string group, int rights)
        {
            try
            {
                _lock.EnterWriteLock();
                if (_groupsById.ContainsKey(id))
                    return;

                ManagerRightsGroup gr = ManagerRightsGroup.Create(id, group, rights);
                if (!_groupsById.ContainsKey(id))
                {
                    _groupsById.Add(id, group);
                    // Dictionary.Add throws ArgumentException if another id already uses this
                    // group name.
                    _groupsByName.Add(group, gr);
                }
            }
            finally { _lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Moves the existing object to the new name and updates its GroupName and the id map.
        /// Returns false and changes nothing if oldName is unknown.
        /// </summary>
        public bool RenameGroupSecurity(string oldName, string newName)
        {
            try
            {
                _lock.EnterWriteLock();
                ManagerRightsGroup gr;
                if (_groupsByName.TryGetValue(oldName, out gr))
                {
                    _groupsByName.Remove(oldName);
                    gr.GroupName = newName;
                    _groupsById[gr.GroupId] = newName;
                    // The indexer is used instead of Add, so an entry already under newName is
                    // replaced rather than causing an exception.
                    _groupsByName[newName] = gr;
                    return true;
                }
                return false;
            }
            finally { _lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Replaces the group's object with one built from the new mask. The name may change, since
        /// the old name entry is removed through the id map.
        /// </summary>
        public void UpdateGroupSecurity(short id, string group, int rights)
        {
            try
            {
                _lock.EnterWriteLock();
                // The id must already be present; the indexer throws KeyNotFoundException
                // otherwise, and the write lock is still released by finally.
                _groupsByName.Remove(_groupsById[id]);
                ManagerRightsGroup gr = ManagerRightsGroup.Create(id, group, rights);
                _groupsById[id] = group;
                _groupsByName[group] = gr;
            }
            finally { _lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Removes by id and by name separately; each removal is a no-op if its key is absent.
        /// </summary>
        public void RemoveGroupSecurity(short id, string group)
        {
            try
            {
                _lock.EnterWriteLock();
                _groupsById.Remove(id);
                _groupsByName.Remove(group);
            }
            finally { _lock.ExitWriteLock(); }
        }

        /// <summary>
        /// A known id returns without change; a new name already in the name map makes Add throw.
        /// The object gets SeeSymbolSecurity set by Create.
        /// </summary>
        public void AddSymbolSecurity(short id, string security, int rights)
        {
            try
            {
                _lock.EnterWriteLock();
                if (_securitiesById.ContainsKey(id))
                    return;

                ManagerRightsSecurity sec = ManagerRightsSecurity.Create(id, security, rights);
                _securitiesById.Add(id, security);
                _securitiesByName.Add(security, sec);
            }
            finally { _lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Symbols added through AddSymbol hold this same object, so their SecurityName changes
        /// with it.
        /// </summary>
        public bool RenameSymbolSecurity(string oldName, string newName)
        {
            try
            {
                _lock.EnterWriteLock();
                ManagerRightsSecurity sr;
                if (_securitiesByName.TryGetValue(oldName, out sr))
                {
                    _securitiesByName.Remove(oldName);
                    sr.SecurityName = newName;
                    _securitiesById[sr.SecurityId] = newName;
                    _securitiesByName[newName] = sr;
                    return true;
                }
                return false;
            }
            finally { _lock.ExitWriteLock(); }
        }

        /// <summary>
        /// A new permission object replaces the old one, also for the symbols already added under
        /// this security.
        /// </summary>
        public void UpdateSymbolSecurity(short id, string security, int rights)
        {
            try
            {
                _lock.EnterWriteLock();
                // The id must already be present; otherwise the indexer throws
                // KeyNotFoundException before anything changes.
                _securitiesByName.Remove(_securitiesById[id]);
                ManagerRightsSecurity sec = ManagerRightsSecurity.Create(id, security, rights);
                _securitiesById[id] = security;
                _securitiesByName[security] = sec;
                // Matching uses the stored object's SecurityId. The keys are copied into a list
                // first, so the dictionary is not written while the query is still enumerating it.
                foreach (var symbol in _symbolsByName.Where(s => s.Value.SecurityId == id).Select(s => s.Key).ToList())
                    _symbolsByName[symbol] = sec;
            }
            finally { _lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Removes the security entries by id and by name. Symbol entries that point at the
        /// security's object are not touched here.
        /// </summary>
        public void RemoveSymbolSecurity(short id, string security)
        {
            try
            {
                _lock.EnterWriteLock();
                _securitiesById.Remove(id);
                _securitiesByName.Remove(security);
            }
            finally { _lock.ExitWriteLock(); }
        }

        /// <summary>
        /// An unknown security is ignored. A duplicate symbol id or name makes Add throw
        /// ArgumentException.
        /// </summary>
        public void AddSymbol(short id, string symbol, string security)
        {
            try
            {
                _lock.EnterWriteLock();
                ManagerRightsSecurity sec;
                if (_securitiesByName.TryGetValue(security, out sec))
                {
                    // The symbol stores the security's own object, not a copy, so renaming the
                    // security shows through the symbol entry.
                    _symbolsById.Add(id, symbol);
                    _symbolsByName.Add(symbol, sec);
                }
            }
            finally { _lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Drops the old entry by id and its old name, then re-adds it under the current
        /// security; an unknown security leaves the symbol removed.
        /// </summary>
        public void UpdateSymbol(short id, string symbol, string security)
        {
            try
            {
                _lock.EnterWriteLock();
                string _sym;
                if (_symbolsById.TryGetValue(id, out _sym))
                {
                    // The name removed is the one stored for this id, so the old name entry goes
                    // even when the caller passes a new name.
                    _symbolsById.Remove(id);
                    _symbolsByName.Remove(_sym);
                }
                ManagerRightsSecurity sec;
                if (_securitiesByName.TryGetValue(security, out sec))
                {
                    _symbolsById.Add(id, symbol);
                    _symbolsByName.Add(symbol, sec);
                }
            }
            finally { _lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Nothing happens unless the id is known. The name entry removed is the symbol argument,
        /// not the name stored for the id.
        /// </summary>
        public void RemoveSymbol(short id, string symbol)
        {
            try
            {
                _lock.EnterWriteLock();
                string _s;
                if (_symbolsById.TryGetValue(id, out _s))
                {
                    _symbolsById.Remove(id);
                    _symbolsByName.Remove(symbol);
                }
            }
            finally { _lock.ExitWriteLock(); }
        }

        /// <summary>
        /// Must run on an instance built without field initializers, such as one from
        /// DataContractSerializer. Otherwise _lock is null and every locked method throws.
        /// </summary>
        public void InitializeLock()
        {
            _lock = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// Keeps members that this contract does not know, so they survive a deserialize and
        /// re-serialize cycle.
        /// </summary>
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

        [NonSerialized]
        ExtensionDataObject theData;

        /// <summary>
        /// The flags are copied without the lock. Only the dictionary copy runs under the source's
        /// read lock. The new instance has its own fresh lock from its field initializer.
        /// </summary>
        public ManagerRights Clone()
        {
            var n = new ManagerRights();
            n.Id = this.Id;
            n.IsAdministrator = this.IsAdministrator;
            n.IsPumping = this.IsPumping;
            n.IsDealer = this.IsDealer;
            n.SeeCommonConfig = this.SeeCommonConfig;
            n.ModifyCommonConfig = this.ModifyCommonConfig;
            n.SeeEmailConfig = this.SeeEmailConfig;
            n.ModifyEmailConfig = this.ModifyEmailConfig;
            n.SendEmail = this.SendEmail;
            n.SeeSMSConfig = this.SeeSMSConfig;
            n.ModifySMSConfig = this.ModifySMSConfig;
            n.SendSMS = this.SendSMS;
            n.SeeMonitoringEvents = this.SeeMonitoringEvents;
            n.SeeMonitoringStates = this.SeeMonitoringStates;
            n.CreateSymbolSecurities = this.CreateSymbolSecurities;
            n.CreateGroups = this.CreateGroups;
            n.SeeJournal = this.SeeJournal;
            n.PerformRollover = this.PerformRollover;
            n.DropSessions = this.DropSessions;
            try
            {
                _lock.EnterReadLock();
                // Passing this instance's maps makes the new instance clear its own empty maps and
                // fill them with cloned entries.
                n.InitializeSymbolsAndGroupsPerms(_groupsById, _groupsByName, _securitiesById, _securitiesByName, _symbolsById, _symbolsByName);
            }
            finally { _lock.ExitReadLock(); }
            return n;
        }
    }
}
