/*
 * Groups the JournalTransactionTypes enum values under display names and maps transaction states
 * to color names. GetGroupsWithItems builds a new dictionary on every call, so callers may change
 * the result freely. Any enum value left out of the five fixed groups is put into an extra
 * "Unknown" group, so adding an enum member never drops it from the grouping.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZalraVo.BusinessObjects
{
    using System;

    public static class JournalTransactionTypesExtensions
    {
        public static Dictionary<string, IEnumerable<JournalTransactionTypes>> GetGroupsWithItems()
        {
            var ordered = new Dictionary<string, IEnumerable<JournalTransactionTypes>>
            {
                {"Trade", new[]
                {
                    JournalTransactionTypes.NewOrder,
                    JournalTransactionTypes.ReplaceOrder,
                    JournalTransactionTypes.CancelOrder,
                    JournalTransactionTypes.ClosePosition,
                    JournalTransactionTypes.Rollover
                }},

                {"TradeInfo", new[]
                {
                    JournalTransactionTypes.GetAccoutnInfo,
                    JournalTransactionTypes.GetSessionStatus,
                    JournalTransactionTypes.ListOrders,
                    JournalTransactionTypes.ListPositions,
                    JournalTransactionTypes.GetTradeHistory
                }},

                {"Feed", new[]
                {
                    JournalTransactionTypes.FeedDataRequest,
                    JournalTransactionTypes.FeedHistoryRequest,
                }},

                {"Session", new[]
                {
                    JournalTransactionTypes.Logon,
                    JournalTransactionTypes.Logout
                }},

                {
                    "Replicator", new[]
                    {
                        JournalTransactionTypes.ReplicateSymbols,
                        JournalTransactionTypes.ReplicateExternalOrder,
                        JournalTransactionTypes.ReplicationInit,
                        JournalTransactionTypes.ReplicationNetting
                    }
                }
            };

            // Flattens all group arrays into one sequence of the values already placed in a group.
            var knownTypes = ordered
                .Values
                .SelectMany(i => i.ToArray());

            // Enum.GetValues lists every declared value, and Except removes both the placed values
            // and any duplicates. For example, if the enum gained a member named in no group, the
            // list would hold just that member and "Unknown" would be added with it.
            var unknownTypes = Enum.GetValues(typeof(JournalTransactionTypes))
                .OfType<JournalTransactionTypes>()
                .Except(knownTypes)
                .ToList();

            // When every value is placed, no "Unknown" key exists, so callers must not assume it
            // is present.
            if (unknownTypes.Any())
                ordered.Add("Unknown", unknownTypes);

            return ordered;
        }

        /// <summary>
        /// Only the four states listed have an entry, and the indexer throws KeyNotFoundException
        /// for any key not listed.
        /// </summary>
        public static readonly Dictionary<JournalTransactionStates, string> JournalTransactionStates2ColorConverter = new Dictionary<JournalTransactionStates, string>()
        {
            {JournalTransactionStates.InProgress, "Gray"},
            {JournalTransactionStates.Succeeded, "Green"},
            {JournalTransactionStates.Rejected, "Yellow"},
            {JournalTransactionStates.Failed, "Red"},
        };
    }
}
