/*
 * Checks the text that requests, faults and messages give for logs and journal headers, the
 * matching rules of trade history subscriptions, client version resolution, journal type grouping,
 * and order and tick conversions. Each test builds objects through their factories or initialisers
 * and compares strings or flags; two pass values through Make.RoundTrip and check the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZalraVo.BusinessObjects.Messaging;
using ZalraVo.BusinessObjects.Requests;
using ZalraVo.BusinessObjects.Versioning;
using ZalraVo.Common;
using ZalraVo.Common.Business;

namespace ZalraVo.BusinessObjects.Tests
{
    public class MessageTests
    {
        [Theory]
        [InlineData(OrderTypes.Stop, "Type=Stop, Amount=1000, Magic=5, StopPrice=1.25, TP=1.3")]
        [InlineData(OrderTypes.Limit, "Type=Limit, Amount=1000, Magic=5, Price=1.25, TP=1.3")]
        public void OpenOrderRequestPutsAStopPriceInStopPrice(OrderTypes type, string fields)
        {
            // The stop row expects 1.25 under StopPrice and the limit row expects it under Price.
            // Null arguments leave no field in the text, and the final true shows up as
            // SkipDealing.
            var request = OpenOrderRequest.Create(1001, type, OrderSides.Buy, "EURUSD", 1000m, 1.25m, null, 1.3m, null, 5, null, true);

            Assert.True(request.SkipDealing);
            Assert.Equal("OpenOrderRequest Symbol=EURUSD, SymbolAlias=null, Side=Buy, " + fields + ", Options=0", request.ToString());
            Assert.Equal("Open " + type + " Order EURUSD 1000", request.JournalTrHeader);
        }

        [Fact]
        public void ReplaceRequestCopiesPriceToStopPriceAndLogsSetFieldsOnly()
        {
            // A single price given to a replace request appears as both Price and StopPrice, and
            // the null arguments are left out of the text.
            var request = OrderReplaceRequest.Create(42, 1.25m, null, 1.3m, null, false);

            Assert.Equal("OrderReplaceRequest OrderId=#42, Price=1.25, StopPrice=1.25, TP=1.3", request.ToString());
            Assert.Equal("Replace Order #42", request.JournalTrHeader);
        }

        [Fact]
        public void ClosePositionHeaderFollowsTheOperation()
        {
            // The header carries the amount for a close by id, the second position for a close-by,
            // and neither for closing all. The close-all text holds only the operation and the
            // symbol.
            Assert.Equal("Close Position #42 for 1.5", ClosePositionRequest.CreateClosePositionById(42, 1.5m, null, false).JournalTrHeader);
            Assert.Equal("Close Position #42 by 43", ClosePositionRequest.CreateCloseByPositions(42, 43, CloseByTypes.CloseByUsingNewOrders, false).JournalTrHeader);
            var all = ClosePositionRequest.CreateCloseAllPositionsForSymbol(1001, "EURUSD", null, true);
            Assert.Equal("Close All Positions", all.JournalTrHeader);
            Assert.Equal("ClosePositionRequest OpType=CloseAll, Symbol=EURUSD", all.ToString());
        }

        [Fact]
        public void JournalRequestTextListsSetFiltersAndTypeLists()
        {
            var request = new TransactJournalRequest
            {
                Account = 5,
                TransactionTypeFilter = new List<JournalTransactionTypes> { JournalTransactionTypes.NewOrder, JournalTransactionTypes.Logon },
                TransactionStateFilter = new List<JournalTransactionStates>()
            };

            // An empty filter list is still printed as [], while Streaming.Direction appears at
            // Forward although the test never sets it.
            Assert.Equal("TransactJournalRequest Account=5, Streaming.Direction=Forward, TransactionTypeFilter=[NewOrder, Logon], TransactionStateFilter=[]", request.ToString());
        }

        [Fact]
        public void JournalRequestTextLeavesOutAnUnsetSeverityFilter()
        {
            var request = new JournalRequest { Account = 5 };

            // With SeverityFilter left unset, the text stops after the direction.
            Assert.Equal("JournalRequest Account=5, Streaming.Direction=Forward", request.ToString());
        }

        [Fact]
        public void TradeHistorySubscriptionMatchesByMode()
        {
            var filled = new TradeReport { TrType = TradeTransTypes.OrderFilled };
            var opened = new TradeReport { TrType = TradeTransTypes.OrderOpened };
            var fills = new TradeHistorySubscription { Mode = AccountHistoryModes.FillCapture };

            // FillCapture accepts an OrderFilled report but not OrderOpened, and Full accepts
            // OrderOpened. A mode value outside the enum throws InvalidOperationException instead
            // of answering false.
            Assert.True(fills.MatchesSubscription(filled));
            Assert.False(fills.MatchesSubscription(opened));
            Assert.True(new TradeHistorySubscription { Mode = AccountHistoryModes.Full }.MatchesSubscription(opened));
            Assert.Throws<InvalidOperationException>(() => new TradeHistorySubscription { Mode = (AccountHistoryModes)9 }.MatchesSubscription(filled));
        }

        [Fact]
        public void FaultTextNamesItsCode()
        {
            var error = ServerFaultException.Create(new SymbolNotFoundFault { Message = "EURUSD" });

            // The exception's Message is the fault's message. The fault text has the form [Fault]
            // Name(code) message, with 100 for SymbolNotFound and 51 for Timeout.
            Assert.Equal("EURUSD", error.Message);
            Assert.Equal("[Fault] SymbolNotFound(100) EURUSD", error.Details.ToString());
            Assert.Equal("ServerFaultException<SymbolNotFoundFault>(EURUSD)", error.ToString());
            Assert.Equal("[Fault] Timeout(51) late", new OperationTimeoutFault { Message = "late" }.ToString());
        }

        [Fact]
        public void TradeMessageRoundTripsWithItsTokenAndContent()
        {
            // A fixed Guid keeps the expected text exact.
            var id = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");
            var message = new TradeMessage
            {
                Transaction = new TransactionToken(id, "session") { Endpoint = "tcp", LastJournalSeqId = 3 },
                Content = OrderReplaceRequest.Create(42, 1.25m, null, null, null, false)
            };

            // The content's type is passed alongside the message. The copy reports RangeId -1
            // although the original never set it. The cloned token keeps id, session and journal
            // sequence id, the last as a short, and the message text shows endpoint and state but
            // not the session.
            var copy = Make.RoundTrip(message, typeof(OrderReplaceRequest));

            Assert.Equal(-1, copy.RangeId);
            var token = copy.Transaction.Clone();
            Assert.Equal(new object[] { id, "session", (short)3 }, new object[] { token.Id, token.SessionId, token.LastJournalSeqId });
            Assert.Equal(42, ((OrderReplaceRequest)copy.Content).OrderId);
            Assert.Equal("ContentType=OrderReplaceRequest, MsgType=PointToPoint, Transaction=Id=" + id + ", Endpoint=tcp, State=Request", copy.ToString());
        }

        /// <summary>
        /// Each row gives the version sent and the one resolved. No version resolves to ext.0.0
        /// with no features, and ext.1.2 gets spec version and symbol colour but no order tag.
        /// ext.1.10 counts as above ext.1.9 and is clamped to it with all three features, so the
        /// minor part is compared as a number; as text, 10 would sort below 9. std.1.0 gets only
        /// the spec version.
        /// </summary>
        [Theory]
        [InlineData(null, "ext.0.0", false, false, false)]
        [InlineData("ext.1.2", "ext.1.2", true, true, false)]
        [InlineData("ext.1.10", "ext.1.9", true, true, true)] // above the current version: clamped
        [InlineData("std.1.0", "std.1.0", true, false, false)]
        public void ClientVersionTurnsOnFeaturesUpToIt(string sent, string resolved, bool specVersion, bool symbolColor, bool orderTag)
        {
            var spec = ClientSpec.ResolveVersion(sent == null ? null : new SpecIdentifier(sent));

            Assert.Equal(resolved, spec.SpecId.FullName);
            Assert.Equal(new[] { specVersion, symbolColor, orderTag }, new[] { spec.SupportsSpecVersion, spec.SupportsSymbolColor, spec.SupportsOrderTag });
        }

        [Fact]
        public void UnknownOrMalformedSpecsAreRejected()
        {
            // An unknown prefix fails on resolving, and a name with two parts or a non-numeric
            // part fails on parsing. ext.2.0 parses, but the ClientSpec constructor refuses it.
            Assert.Throws<VersioningException>(() => ClientSpec.ResolveVersion(new SpecIdentifier("fix.1.0")));
            Assert.Throws<VersioningException>(() => new SpecIdentifier("ext.1"));
            Assert.Throws<VersioningException>(() => new SpecIdentifier("ext.1.a"));
            Assert.Throws<VersioningException>(() => new ClientSpec(new SpecIdentifier("ext.2.0")));
        }

        [Fact]
        public void JournalGroupsListEveryTransactionTypeOnce()
        {
            var groups = JournalTransactionTypesExtensions.GetGroupsWithItems();

            var all = Enum.GetValues(typeof(JournalTransactionTypes)).Cast<JournalTransactionTypes>();
            // Comparing the sorted enum values with the sorted union of all groups fails if a type
            // is missing from every group or listed in two of them.
            Assert.Equal(all.OrderBy(t => t), groups.Values.SelectMany(g => g).OrderBy(t => t));
            Assert.Equal(JournalTransactionTypes.Unknown, Assert.Single(groups["Unknown"]));
            Assert.Contains(JournalTransactionTypes.Rollover, groups["Trade"]);
        }
    }

    public class OrderTests
    {
        [Fact]
        public void ObservableOrderNotifiesOnlyChangedFields()
        {
            var order = new Order { Symbol = "EURUSD", Type = OrderTypes.Limit, Price = 1.2m, Amount = 1000 };
            // Update is expected to raise PropertyChanged for Price and Status only: Magic also
            // differs but raises nothing. The wrapped Order keeps its price of 1.2, and Profit set
            // through IOrderModel lands in Properties.
            var model = new ObservableOrder(order, null);
            var raised = new List<string>();
            model.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            Assert.True(model.IsCalculated);

            var next = model.Clone();
            next.Price = 1.3m;
            next.Status = OrderStatuses.Calculated;
            next.Magic = 9;
            model.Update(next);

            Assert.Equal(new[] { "Price", "Status" }, raised);
            Assert.True(model.IsCalculated);
            Assert.Equal(1.2m, order.Price);
            ((IOrderModel)model).Profit = 5m;
            Assert.Equal(5m, model.Properties.Profit);
        }

        [Theory]
        [InlineData(OrderTypes.Limit, true)]
        [InlineData(OrderTypes.Stop, true)]
        [InlineData(OrderTypes.Market, false)]
        [InlineData(OrderTypes.Position, false)]
        public void OnlyLimitAndStopOrdersArePending(OrderTypes type, bool pending)
        {
            // Only Limit and Stop count as pending; Market and Position do not.
            Assert.Equal(pending, new Order { Type = type }.GetIsPending());
        }

        [Fact]
        public void SymbolTickConvertsToAndFromTheTopOfTheBook()
        {
            var tick = Make.Tick();

            // Converting to a quote keeps symbol, time, bid and ask. Converting back gives one bid
            // record and one ask record, both with volume 0.
            var quote = SymbolTick.Convert(tick);
            Assert.Equal(new object[] { "EURUSD", Make.Time, 1.15m, 1.2m }, new object[] { quote.Symbol, quote.Time, quote.Bid, quote.Ask });

            var back = SymbolTick.Convert(quote);
            Assert.Equal(new[] { Make.Rec(FxPriceType.Bid, 1.15m, 0), Make.Rec(FxPriceType.Ask, 1.2m, 0) }, back.Level2);
        }

        [Fact]
        public void FeedSourceTypeNamesMapBothWays()
        {
            // Each FeedSourceType must survive the trip to its implementation name and back, and a
            // name that no type maps to throws ArgumentException.
            foreach (FeedSourceType type in Enum.GetValues(typeof(FeedSourceType)))
                Assert.Equal(type, FeedSource.GetType(FeedSource.GetImplementaton(type)));
            Assert.Throws<ArgumentException>(() => FeedSource.GetType("<unknown>"));
        }
    }
}
