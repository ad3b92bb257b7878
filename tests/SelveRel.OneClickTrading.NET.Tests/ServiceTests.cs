using System;
using System.Collections.Generic;
using SelveRel.OneClickTrading.NET.Core;
using Xunit;

namespace SelveRel.OneClickTrading.NET.Tests
{
    /// <summary>
    /// The terminal's start: Run with its parameter string, and the level-2 service it starts.
    /// </summary>
    [Collection("stand")]
    public class ServiceTests
    {
        private readonly Stand _stand;

        public ServiceTests(Stand stand)
        {
            _stand = stand;
            stand.Drain();
        }

        [Fact]
        public void Run_WithoutWindow_ServesLevel2OfSubscribedSymbolsAndMargin_AndReleasesThemAtTheEnd()
        {
            // Another chart's service, started first: its feed handler comes before this one's.
            int other, handle;
            Assert.Equal(0, OneClickTraderBuilder.Run(_stand.Parameters(out other)));
            Assert.Equal(0, OneClickTraderBuilder.Run(_stand.Parameters(out handle)));
            Stand.WaitForFeed();
            var terminal = _stand.Terminal(handle);

            terminal.Execute("subscribe EURUSD 5");
            terminal.Execute("quote GBPUSD 1.30000 1.30015 3");
            terminal.Execute("quote EURUSD 1.20000 1.20012 5");
            var skipped = new List<string>();
            Assert.StartsWith("PushLevel2 EURUSD bids[5] 1.2x1000000 1.19999x2000000 ", _stand.Expect("PushLevel2 EURUSD bids[5] 1.2x", skipped));
            Assert.DoesNotContain(skipped, line => line.Contains("GBPUSD"));

            // A new depth for the same symbol: the book comes again, cut to it.
            terminal.Execute("subscribe EURUSD 2");
            Assert.Equal("PushLevel2 EURUSD bids[2] 1.2x1000000 1.19999x2000000 asks[2] 1.20012x1000000 1.20013x2000000",
                _stand.Expect("PushLevel2 EURUSD bids[2]"));

            // 1 lot of 100,000 EUR at leverage 100, in USD at the ask.
            terminal.Execute("orders 100 10000 USD EURUSD buy 1 1.2");
            Assert.Equal("PushMargin 1200.12", _stand.Expect("PushMargin"));

            terminal.Execute("unsubscribe EURUSD");
            terminal.Execute("subscribe GBPUSD 3");
            terminal.Execute("quote EURUSD 1.22000 1.22012 5");
            terminal.Execute("quote GBPUSD 1.31000 1.31015 3");
            skipped.Clear();
            _stand.Expect("PushLevel2 GBPUSD bids[3] 1.31x", skipped);
            Assert.DoesNotContain(skipped, line => line.Contains("1.22"));

            // At the end the depth held here is released: the server drops GBPUSD to the other
            // chart's depth and sends its book again.
            var otherTerminal = _stand.Terminal(other);
            otherTerminal.Execute("subscribe GBPUSD 1");
            Assert.False(terminal.Execute("quit"));
            _stand.Expect("PushLevel2 GBPUSD bids[1] 1.31x");
            Assert.False(otherTerminal.Execute("quit"));
        }

        [Fact]
        public void Parameters_TakeTheLastValueOfAKey_AndNumbersInInvariantForm()
        {
            int handle;
            var parameters = new Parameters(_stand.Parameters(out handle, 0, "|Symbol=GBPUSD|AccountServer=a=b||LotSize=1000.5"));

            Assert.Equal(handle, parameters.Handle.Value.ToInt32());
            Assert.Equal("GBPUSD", parameters.Symbol);
            Assert.Equal("a=b", parameters.AccountServer);
            Assert.Equal(1000.5, parameters.LotSize);
            Assert.Equal(0.00001, parameters.TickSize);
            Assert.True(parameters.IsDemo);
            Assert.False(parameters.IsCrypto);
        }

        [Fact]
        public void Parameters_MissingKeyBadSegmentOrNumber_FailAndRunReturnsOne()
        {
            int handle;
            string parameters = _stand.Parameters(out handle);

            Assert.Throws<KeyNotFoundException>(() => new Parameters(parameters.Replace("Digits", "Digit")));
            Assert.Throws<ArgumentException>(() => new Parameters(parameters + "|Digits 5"));
            Assert.Throws<FormatException>(() => new Parameters(parameters + "|Digits=five"));
            Assert.Equal(1, OneClickTraderBuilder.Run(parameters + "|Digits=five"));
        }
    }
}
