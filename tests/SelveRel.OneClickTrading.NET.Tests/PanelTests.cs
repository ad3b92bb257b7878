using System;
using SelveRel.OneClickTrading.NET.ChartModel;
using SelveRel.OneClickTrading.NET.Core;
using TerminalHost;
using Xunit;

namespace SelveRel.OneClickTrading.NET.Tests
{
    /// <summary>
    /// The panel's jobs through Core.OneClickTrader and ChartDataModel, with the terminal stand-in.
    /// </summary>
    [Collection("stand")]
    public class PanelTests
    {
        private readonly Stand _stand;

        public PanelTests(Stand stand)
        {
            _stand = stand;
            // Lines left over from earlier tests would otherwise satisfy Expect or count toward
            // Lines.Count.
            stand.Drain();
        }

        private string Sent(string function)
        {
            // The bridge adds " not answered: " and NoTradeServer after each call it cannot pass
            // on, and this cuts that suffix off. If the marker is missing, IndexOf returns -1 and
            // Substring throws, failing the test.
            string line = _stand.Expect(function + "(");
            return line.Substring(0, line.IndexOf(" not answered: " + NativeBridge.NoTradeServer));
        }

        /// <summary>
        /// Without level 2, the adviser started and symbol info in; errors are not shown.
        /// </summary>
        private Panel ReadyPanel()
        {
            // Post(1) and SymbolInfo make the trader ready at bid 1.10000 and ask 1.10012. Errors
            // are hidden so that the no-trade-server reply opens no message box between commands.
            var panel = new Panel(_stand, Panel.NoBroker);
            panel.Post(1);
            panel.SymbolInfo(1.10000, 1.10012);
            panel.Dm.IsShowErrorMessage = false;
            return panel;
        }

        [Fact]
        public void Orders_ReachOrderSend_WithSideVolumeAndStopsInPoints()
        {
            using (var panel = ReadyPanel())
            {
                var dm = panel.Dm;
                // Volume 0.3 with take profit 20 and stop loss 10, which the orders below carry as
                // the offsets 0.002 and -0.001.
                dm.VolumeStr = "0.3";
                dm.PendingTpValue = 20;
                dm.PendingSlValue = 10;

                panel.Confirmed(dm.OnBuy);
                // A buy goes out as type 0 at the ask 1.10012. The sell below goes out as type 1
                // at the bid, printed as 1.1, and its stop and take offsets change sign.
                Assert.Equal("OrderSend(EURUSD, 0, 0.3, 1.10012, 0, -0.001, 0.002, OCT, 0, 0, -1)", Sent("OrderSend"));
                panel.Confirmed(dm.OnSell);
                Assert.Equal("OrderSend(EURUSD, 1, 0.3, 1.1, 0, 0.001, -0.002, OCT, 0, 0, -1)", Sent("OrderSend"));

                dm.PendingPrice = 1.09m;
                // Pending orders use PendingPrice 1.09: a buy limit is type 2, and with
                // IsPendingOrderBuy false the stop goes out as type 5 with the sell-side signs.
                panel.Confirmed(dm.OnLimit);
                Assert.Equal("OrderSend(EURUSD, 2, 0.3, 1.09, 0, -0.001, 0.002, OCT, 0, 0, -1)", Sent("OrderSend"));
                dm.IsPendingOrderBuy = false;
                panel.Confirmed(dm.OnStop);
                Assert.Equal("OrderSend(EURUSD, 5, 0.3, 1.09, 0, 0.001, -0.002, OCT, 0, 0, -1)", Sent("OrderSend"));

                // The terminal's trade error is shown in the panel's message box.
                dm.IsShowErrorMessage = true;
                // Confirmed is not used here, because the box stays open with the error and the
                // controls stay disabled, so the count of re-enables that Confirmed waits for
                // would never be reached.
                dm.OnBuy();
                dm.OnOperationConfirmed();
                Assert.True(panel.MsgBox.WaitOne(5000));
                Assert.Equal(NativeBridge.NoTradeServer, dm.MsgBoxMessage);
                Assert.True(dm.IsMsgBoxVisible);
                Assert.False(dm.IsControlEnabled);
            }
        }

        [Fact]
        public void CloseCommands_EachReachItsTerminalCall()
        {
            using (var panel = ReadyPanel())
            {
                var dm = panel.Dm;
                // The percentage 33.5 reaches the terminal as 34 (see the CloseByVolumePercentage
                // entry).
                dm.CsPercentage = 33.5m;
                // Each entry holds the command, the function to wait for and the exact call
                // expected. OnLimits, OnStops, OnSymb and OnAll share ClosePending and differ only
                // in its argument, 0 to 3.
                var commands = new Tuple<Action, string, string>[]
                {
                    Tuple.Create<Action, string, string>(dm.OnCloseAll, "CloseAll", "CloseAll()"),
                    Tuple.Create<Action, string, string>(dm.OnCP, "CloseProfit", "CloseProfit()"),
                    Tuple.Create<Action, string, string>(dm.OnCL, "CloseLoss", "CloseLoss()"),
                    Tuple.Create<Action, string, string>(dm.OnCB, "CloseAllBuy", "CloseAllBuy()"),
                    Tuple.Create<Action, string, string>(dm.OnCsSimple, "CloseAllSell", "CloseAllSell()"),
                    Tuple.Create<Action, string, string>(dm.OnCS, "CloseByVolumePercentage", "CloseByVolumePercentage(34)"),
                    Tuple.Create<Action, string, string>(dm.OnLimits, "ClosePending", "ClosePending(0)"),
                    Tuple.Create<Action, string, string>(dm.OnStops, "ClosePending", "ClosePending(1)"),
                    Tuple.Create<Action, string, string>(dm.OnSymb, "ClosePending", "ClosePending(2)"),
                    Tuple.Create<Action, string, string>(dm.OnAll, "ClosePending", "ClosePending(3)"),
                };
                foreach (var command in commands)
                {
                    panel.Confirmed(command.Item1);
                    Assert.Equal(command.Item3, Sent(command.Item2));
                }
            }
        }

        [Fact]
        public void Order_BeforeTheTerminalIsReady_IsNotSent()
        {
            // With neither Post nor SymbolInfo done, OnBuy is refused with the not-ready message.
            // OnOperationCanceled closes that box before the next attempt.
            using (var panel = new Panel(_stand, Panel.NoBroker))
            {
                var dm = panel.Dm;
                dm.OnBuy();
                Assert.Equal("Meta feed is not ready for trading", dm.MsgBoxMessage);
                dm.OnOperationCanceled();
                dm.IsShowErrorMessage = false;

                // Symbol info has come, but the adviser has not started: nothing is sent.
                panel.SymbolInfo(1.10000, 1.10012);
                // The confirmation still completes and the controls come back, but the bridge
                // prints nothing, so the queue stays at zero.
                panel.Confirmed(dm.OnBuy);
                Assert.Equal(0, _stand.Lines.Count);

                panel.Post(1);
                panel.Confirmed(dm.OnBuy);
                // Once the adviser has started the order goes out, with the default volume 0.1.
                Assert.StartsWith("OrderSend(EURUSD, 0, 0.1, 1.10012,", _stand.Expect("OrderSend"));
            }
        }

        [Fact]
        public void VolumePresets_KeepEightDifferentValues_AndBadTextBlocksOrders()
        {
            using (var panel = ReadyPanel())
            {
                var dm = panel.Dm;

                // Text with a comma is read as 0.7. After an order is confirmed, 0.7 is placed in
                // sorted order among the eight presets.
                dm.VolumeStr = "0,7";
                Assert.Equal(0.7m, dm.Volume);
                panel.Confirmed(dm.OnBuy);
                Assert.Equal(new[] { 0.2m, 0.3m, 0.5m, 0.7m, 1m, 2m, 5m, 10m }, dm.ArVolume);

                // Text that cannot be read gives a volume of zero, and OnBuy then asks for no
                // confirmation.
                dm.VolumeStr = "abc";
                Assert.Equal(0m, dm.Volume);
                dm.OnBuy();
                Assert.False(dm.IsMsgBoxVisible);
            }
        }

        [Fact]
        public void Quotes_GiveDepthRowsVwapAndSpread()
        {
            using (var panel = new Panel(_stand))
            {
                var dm = panel.Dm;
                Stand.WaitForFeed();
                dm.MarketDepth = 2;
                dm.IsDepthOfMarketInMio = true;
                // With LotSize 100000, 15 lots is 1.5M, and VWAP prices the order over that volume
                // rather than at the best quote.
                dm.VolumeStr = "15";
                dm.IsVWAP = true;

                _stand.Terminal(panel.Handle).Execute("quote EURUSD 1.09990 1.10000 3");
                // The bid 1.09989 is one step worse than the quoted 1.09990 by the same VWAP rule
                // as the ask below. With depth 2 the list has two rows whose bid volumes add up to
                // 3.00M.
                Stand.WaitFor(() => dm.Bid.OriginalVal == 1.09989);
                Assert.Equal(2, dm.LstDepthOfMarket.Count);
                Assert.Equal("3.00M", dm.BidVolumeSum);
                // 1.5M: all of the best level and half of the next, rounded against the trader.
                Assert.Equal(1.10001, dm.Ask.OriginalVal);
                // The spread 1.10001 - 1.09989 = 0.00012 is shown as "1.2". With VWAP off it falls
                // back to 1.10000 - 1.09990, shown as "1.0".
                Assert.Equal("1.2", dm.Mt4Spread);
                Assert.False(dm.IsBuyVwapOverload);

                dm.VolumeStr = "70";
                // At 70 lots, which is 7M, the flag reports that the book cannot fill the buy.
                Assert.True(dm.IsBuyVwapOverload);
                dm.IsVWAP = false;
                Assert.Equal("1.0", dm.Mt4Spread);
                Assert.Equal(TrafficLightEnum.Green, dm.TrafficLightVal);
            }
        }

        [Fact]
        public void TrafficLight_RedWhenTheFeedStops_YellowWhenItStarts_GreenOnATick()
        {
            using (var panel = new Panel(_stand))
            {
                var dm = panel.Dm;
                Stand.WaitForFeed();
                _stand.Terminal(panel.Handle).Execute("quote EURUSD 1.10100 1.10110");
                // Green is reached before the handler is added, so the queue records only the
                // changes that Stop and Start cause.
                Stand.WaitFor(() => dm.TrafficLightVal == TrafficLightEnum.Green);
                var lights = new System.Collections.Concurrent.ConcurrentQueue<TrafficLightEnum>();
                dm.TrafficLightChanged += () => lights.Enqueue(dm.TrafficLightVal);
                var feed = DataFeedBuilder._dfe.Instance;

                feed.Stop();
                // FeedStopped sets red through the Panel handler and the controls are disabled.
                Stand.WaitFor(() => dm.TrafficLightVal == TrafficLightEnum.Red);
                Assert.False(dm.IsControlEnabled);

                // On logon the server sends the symbol's last quote again: a tick.
                feed.Start();
                // Start gives yellow through FeedStarted and then green from the repeated quote,
                // so the queue holds three entries: red, yellow, green.
                Stand.WaitFor(() => lights.Count == 3);
                Assert.Equal(new[] { TrafficLightEnum.Red, TrafficLightEnum.Yellow, TrafficLightEnum.Green }, lights.ToArray());
                Assert.True(dm.IsControlEnabled);
            }
        }

        [Fact]
        public void Margin_ForAnOrdersMessage_ComesFromTheCalculator()
        {
            using (var panel = new Panel(_stand))
            {
                var dm = panel.Dm;
                Stand.WaitForFeed();
                var terminal = _stand.Terminal(panel.Handle);
                terminal.Execute("quote EURUSD 1.10200 1.10212");
                Stand.WaitFor(() => dm.Ask.OriginalVal == 1.10212);

                // One lot bought at leverage 100, priced at the ask, gives a margin of 100000 ×
                // 1.10212 / 100 = 1,102.12. The margin level is 10000 / 1102.12 ≈ 9.0734, shown as
                // 907.34%.
                terminal.Execute("orders 100 10000 USD EURUSD buy 1 1.1");
                Stand.WaitFor(() => dm.Mrgn == "1,102.12");
                Assert.Equal("907.34%", dm.MrgnLvl);
            }
        }
    }
}
