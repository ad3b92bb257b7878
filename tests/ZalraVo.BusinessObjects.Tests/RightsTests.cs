/*
 * Checks ManagerRights. Bit masks are turned into permission checks and back, per-group and
 * per-symbol rights are reached through security names, and those registrations are renamed and
 * updated. The tests also use a deserialized copy and filter a configuration change set by what a
 * manager may see. Manager builds a fresh instance for id 7 with the given masks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZalraVo.BusinessObjects.Configuration;

namespace ZalraVo.BusinessObjects.Tests
{
    public class RightsTests
    {
        static ManagerRights Manager(int rights = 0, long rightsEx = 0)
        {
            var manager = new ManagerRights();
            manager.UpdateManagerSecurity(7, rights, rightsEx);
            return manager;
        }

        [Fact]
        public void RightsBitsDecodeToChecksAndEncodeBack()
        {
            // Shift binds tighter than OR, so this is 8 | 16 | 8388608 = 8388632, which
            // RightsToInt must return unchanged.
            const int rights = 8 | 16 | 1 << 23; // see and modify common config, create groups
            var manager = Manager(rights, 1 | 8); // see journal, drop sessions

            Assert.True(manager.CheckSeeCommonConfig() && manager.CheckModifyCommonConfig() && manager.CheckCreateGroups());
            Assert.True(manager.CheckSeeJournal() && manager.CheckDropSessions());
            Assert.False(manager.CheckDealer() || manager.CheckPerformRollover() || manager.CheckAdmin());
            Assert.Equal(rights, manager.RightsToInt());
            // 1 | 8 in the extended mask gives 9.
            Assert.Equal(9, manager.RightsExToInt());
        }

        [Fact]
        public void ModifyRightNeedsItsSeeRightUnlessAdministrator()
        {
            var manager = Manager(16 | 512); // modify common and SMS config, without seeing them
            // Modify bits 16 and 512 without their see bits give false. Setting the mask to 1
            // alone then turns on modify, e-mail and order creation in any group.
            Assert.False(manager.CheckModifyCommonConfig() || manager.CheckModifySMSConfig());

            manager.UpdateManagerSecurity(7, 1, 0);
            Assert.True(manager.CheckModifyCommonConfig() && manager.CheckSendEmail() && manager.CheckCreateOrder("any group"));
        }

        [Fact]
        public void GroupAndSymbolChecksFollowTheirChains()
        {
            var manager = Manager();
            // Group rights attach to a group name and symbol rights to a security name, with each
            // symbol registered under a security. GOLD names a security that has no rights entry,
            // so its checks fail, as do checks on the unregistered group vip.
            manager.AddGroupSecurity(1, "retail", 2 | 64); // see accounts, see orders
            manager.AddSymbolSecurity(1, "forex", 2 | 16); // see symbols, see ticks
            manager.AddSymbol(1, "EURUSD", "forex");
            manager.AddSymbol(2, "GOLD", "metals"); // unknown security: not registered

            Assert.True(manager.CheckSeeOrder("retail"));
            Assert.False(manager.CheckModifyOrder("retail") || manager.CheckSeeTradeHistory("retail") || manager.CheckSeeGroup("vip"));
            Assert.True(manager.CheckSeeSymbolTicks("EURUSD"));
            Assert.False(manager.CheckSendSymbolTicks("EURUSD") || manager.CheckSeeSymbol("GOLD"));
            // Only groups that have rights entries appear in the visible groups string.
            Assert.Equal("retail", manager.GetVisibleGroupsString());

            // New rights of a security reach the symbols already under it.
            manager.UpdateSymbolSecurity(1, "forex", 2);
            Assert.False(manager.CheckSeeSymbolTicks("EURUSD"));
        }

        [Fact]
        public void GroupUpdatesKeepIdsAndNamesInStep()
        {
            var manager = Manager();
            manager.AddGroupSecurity(1, "retail", 2);
            // Renaming works once: the second call finds no retail and returns false, and the
            // rights follow the new name clients.
            Assert.True(manager.RenameGroupSecurity("retail", "clients"));
            Assert.False(manager.RenameGroupSecurity("retail", "other"));
            Assert.True(manager.CheckSeeAccount("clients"));

            manager.UpdateGroupSecurity(1, "clients", 0);
            Assert.False(manager.CheckSeeAccount("clients"));
            // Updating an unknown id throws KeyNotFoundException, and adding a new id under a name
            // already in use throws ArgumentException.
            Assert.Throws<KeyNotFoundException>(() => manager.UpdateGroupSecurity(2, "vip", 0));
            Assert.Throws<ArgumentException>(() => manager.AddGroupSecurity(3, "clients", 0));
        }

        [Fact]
        public void RenamedSymbolKeepsNoRightsUnderItsOldName()
        {
            var manager = Manager();
            manager.AddSymbolSecurity(1, "forex", 2);
            manager.AddSymbol(1, "EURUSD", "forex");

            // UpdateSymbol moves id 1 to a new name. The old name stays without rights until a new
            // symbol is added under it.
            manager.UpdateSymbol(1, "EURUSD.m", "forex");

            Assert.True(manager.CheckSeeSymbol("EURUSD.m"));
            Assert.False(manager.CheckSeeSymbol("EURUSD"));
            manager.AddSymbol(2, "EURUSD", "forex");
            Assert.True(manager.CheckSeeSymbol("EURUSD"));
        }

        [Fact]
        public void DeserializedRightsWorkOnceTheLockIsRecreated()
        {
            var manager = Manager(4);
            manager.AddGroupSecurity(1, "retail", 2);

            var copy = Make.RoundTrip(manager);

            // Until InitializeLock is called, the copy's checks throw NullReferenceException.
            // Afterwards the carried-over masks and group rights answer as before.
            Assert.Throws<NullReferenceException>(() => copy.CheckDealer());
            copy.InitializeLock();
            Assert.True(copy.CheckDealer() && copy.CheckSeeAccount("retail"));
        }

        static KeyValuePair<PumpingTransactionType, T> Added<T>(T item)
        {
            // Pairs an item with TRANS_ADD, forming a change set entry for an addition.
            return new KeyValuePair<PumpingTransactionType, T>(PumpingTransactionType.TRANS_ADD, item);
        }

        [Fact]
        public void ChangeSetCopyHoldsOnlyWhatTheManagerMaySee()
        {
            var set = new ConfigurationChangeSet { Version = 3 };
            set.ManagerRights.Add(Added(new ManagerRightsInfo { Id = 7 }));
            set.ManagerRights.Add(Added(new ManagerRightsInfo { Id = 8 }));
            set.Symbols.Add(Added<SymbolInfo>(new GroupSymbolInfo { Symbol = "EURUSD" }));
            set.Symbols.Add(Added(new SymbolInfo { Symbol = "GOLD" }));
            set.Groups.Add(Added(new GroupInfo { Name = "retail" }));
            set.GroupSecurities.Add(Added(new GroupSecurity { Group = "retail", Security = "metals" }));
            set.FeedSources.Add(Added(new FeedSource()));
            var manager = Manager();
            manager.AddGroupSecurity(1, "retail", 0);
            manager.AddSymbolSecurity(1, "forex", 2);
            manager.AddSymbol(1, "EURUSD", "forex");

            // With manager 7, the copy keeps only that manager's own rights entry and only the
            // symbol it may see, as a new object of the same GroupSymbolInfo type. It also keeps
            // the retail group even though that group's rights are 0, while group securities and
            // feed sources are dropped.
            var seen = set.Clone(manager);

            Assert.Equal(3, seen.Version);
            Assert.Equal(new short[] { 7 }, seen.ManagerRights.Select(p => p.Value.Id));
            var symbol = Assert.IsType<GroupSymbolInfo>(Assert.Single(seen.Symbols).Value);
            Assert.NotSame(set.Symbols[0].Value, symbol);
            Assert.Single(seen.Groups);
            Assert.Empty(seen.GroupSecurities);
            Assert.Empty(seen.FeedSources);

            // Cloning with null keeps every entry: two rights, two symbols and one of each other
            // kind.
            var all = set.Clone(null);
            Assert.Equal(new[] { 2, 2, 1, 1, 1 }, new[] { all.ManagerRights.Count, all.Symbols.Count, all.Groups.Count, all.GroupSecurities.Count, all.FeedSources.Count });
        }
    }
}
