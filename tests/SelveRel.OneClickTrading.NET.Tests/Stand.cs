using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using OCTL2.Service;
using SelveRel.Extended;
using SelveRel.Lrp;
using SelveRel.OneClickTrading.NET.ChartModel;
using SelveRel.OneClickTrading.NET.Core;
using SelveRel.OneClickTrading.NET.Core.Settings;
using TerminalHost;
using Xunit;

namespace SelveRel.OneClickTrading.NET.Tests
{
    [CollectionDefinition("stand")]
    public class StandCollection : ICollectionFixture<Stand>
    {
    }

    /// <summary>
    /// What surrounds the plug-in, once for all tests: the settings-service stand-in on a free
    /// loopback port that OCTL2Service.address beside the plug-in names, and the terminal stand-in's
    /// native bridge (for DllPath) and trading server (the one the service's connections name).
    /// The plug-in's configuration starts as a first start leaves it: the service's connection of
    /// the account the tests use is in both files.
    /// </summary>
    public sealed class Stand : IDisposable
    {
        public const string DllPath = "terminal-bridge";
        public static readonly string Folder = Path.GetDirectoryName(typeof(Parameters).Assembly.Location);
        public static readonly string UserFile = typeof(Parameters).Assembly.Location + ".xml";
        public static readonly string DefaultFile = Path.Combine(Folder, "DefaultSettings.SelveRel.OneClickTrading.NET.dll.xml");

        public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
        public readonly NativeBridge Bridge;
        public readonly TradingServer Server;
        private readonly ServiceHost _service;
        private int _lastHandle;

        public Stand()
        {
            File.Delete(UserFile);
            File.Delete(DefaultFile);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string address = string.Format("http://127.0.0.1:{0}/OCTL2Service", ((IPEndPoint)listener.LocalEndpoint).Port);
            listener.Stop();
            File.WriteAllText(Path.Combine(Folder, "OCTL2Service.address"), address);
            _service = SettingsService.Open(address, Path.Combine(Folder, "OCTL2Service.xml"));

            Server = TerminalHost.Terminal.CreateServer("127.0.0.1:5001", "EURUSD,GBPUSD,USDJPY");
            Bridge = new NativeBridge(Lines.Add);
            LocalClient.Register(DllPath, Bridge.Invoke);
            ConfigurationLoader.GetConnectionFromSettingsOrFromService("SFT", ConnectionType.ECN, true);
        }

        /// <summary>
        /// Run's parameter string for a new adviser handle; later keys in extra win.
        /// </summary>
        public string Parameters(out int handle, int hwnd = 0, string extra = "")
        {
            handle = Interlocked.Increment(ref _lastHandle);
            return string.Format("Handle={0}|DllPath={1}|IsServerAllowed=1|Symbol=EURUSD|AccountNumber=100|TimeFrame=60|Digits=5|" +
                "AccountServer=SelveRel-Demo|TerminalCompany=SelveRel Ltd.|AccountCompany=SelveRel Ltd.|IsCrypto=0|IsDemo=1|" +
                "MarginCalcMode=0|LotSize=100000|TickSize=0.00001|Precision=5|Hwnd={2}{3}", handle, DllPath, hwnd, extra);
        }

        public TerminalHost.Terminal Terminal(int handle)
        {
            return new TerminalHost.Terminal(Bridge, Server, handle, Lines.Add);
        }

        public void Drain()
        {
            string line;
            while (Lines.TryTake(out line))
            {
            }
        }

        /// <summary>
        /// The next line the bridge prints that starts so; the lines before it go to skipped.
        /// </summary>
        public string Expect(string start, List<string> skipped = null)
        {
            string line;
            while (Lines.TryTake(out line, 5000))
            {
                if (line.StartsWith(start))
                    return line;
                if (skipped != null)
                    skipped.Add(line);
            }
            throw new Xunit.Sdk.XunitException("The terminal got no " + start);
        }

        public static void WaitFor(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(condition, 5000), "timed out");
        }

        /// <summary>
        /// The feed is logged on and knows the server's symbols.
        /// </summary>
        public static void WaitForFeed()
        {
            WaitFor(() => DataFeedBuilder._dfe != null && DataFeedBuilder._dfe._Symbols.Count > 0);
        }

        /// <summary>
        /// Both configuration files gone and loaded anew.
        /// </summary>
        public static void ResetConfiguration()
        {
            File.Delete(UserFile);
            File.Delete(DefaultFile);
            ConfigurationLoader.Instance = null;
            ConfigurationLoader.Load();
        }

        public void Dispose()
        {
            LocalClient.Unregister(DllPath);
            Server.Dispose();
            _service.Close();
        }
    }

    /// <summary>
    /// A trading panel joined as Run and wpfHosterCtrl.Attach join it, without the WPF view: the
    /// trader, its model with the handlers the host control attaches, and the feed subscription.
    /// </summary>
    internal sealed class Panel : IDisposable
    {
        /// <summary>
        /// A company no service knows: no level 2, prices come with the terminal's symbol info.
        /// </summary>
        internal const string NoBroker = "|TerminalCompany=Nobody|AccountCompany=Nobody";

        internal readonly int Handle;
        internal readonly OneClickTrader Trader;
        internal readonly ChartDataModel Dm = new ChartDataModel();
        internal readonly AutoResetEvent MsgBox = new AutoResetEvent(false);
        internal int Enabled;
        private readonly Stand _stand;
        private readonly int _depth;

        internal Panel(Stand stand, string extra = "")
        {
            _stand = stand;
            Trader = new OneClickTrader(new Parameters(stand.Parameters(out Handle, 1, extra)));
            Dm.InitAfterAttach(Trader);
            Dm.MarketDepth = _depth = ConfigurationLoader.Instance.GetMarketDepth(Dm.MetaCompany.ToString(), Dm.ConnType, Dm.IsDemo);
            Trader.Tick += (sender, e) => Dm.TraderOnTick(e);
            Trader.MetaSymbolInfo += (sender, e) => Dm.TraderOnMetaSymbolInfo(e);
            Trader.MarginCalculated += (sender, e) => Dm.MarginChanged(e);
            Trader.FeedStarted += () => Dm.TrafficLightVal = TrafficLightEnum.Yellow;
            Trader.FeedStopped += () => Dm.TrafficLightVal = TrafficLightEnum.Red;
            Dm.MsgBoxUpdated = () => MsgBox.Set();
            Dm.ControlEnabledChanged += () => { if (Dm.IsControlEnabled) Interlocked.Increment(ref Enabled); };

            DataFeedBuilder.Reconnect(Dm.MetaCompany.ToString(), Dm.L2Required, Dm.IsServerAllowed, Dm.IsDemo, Dm.ConnType, Dm.SymbolPostfix, Dm.SymbolPlusPostfix);
            Trader.SubscribeOnTick();
            DataFeedBuilder.SubscribeOnSymbol(Dm.L2Required, Dm.SymbolPlusPostfix, _depth, Dm.IsDemo, Dm.IsServerAllowed, Dm.ConnType);
        }

        /// <summary>
        /// A terminal event, once the trader has dispatched it: 1 adviser started, 2 symbol info.
        /// </summary>
        internal void Post(int code, Action<MemoryBuffer> answer = null)
        {
            Assert.True(_stand.Bridge.Post(Handle, code, answer).Wait(5000));
        }

        /// <summary>
        /// Message 2 with bid and ask; the other figures are zero, the account currency USD.
        /// </summary>
        internal void SymbolInfo(double bid, double ask)
        {
            Post(2, args =>
            {
                args.WriteDouble(bid);
                args.WriteDouble(ask);
                for (int i = 0; i < 9; i++)
                    args.WriteDouble(0);
                args.WriteAString("USD");
                for (int i = 0; i < 3; i++)
                    args.WriteDouble(0);
            });
        }

        /// <summary>
        /// Asks for confirmation, confirms, and waits until the command has run and the controls
        /// are enabled again.
        /// </summary>
        internal void Confirmed(Action command)
        {
            int enabled = Enabled;
            command();
            Assert.True(Dm.IsMsgBoxVisible);
            Dm.OnOperationConfirmed();
            Stand.WaitFor(() => Enabled >= enabled + 2);
        }

        /// <summary>
        /// As the panel closes: its symbol unsubscribed, then the terminal's shutdown code.
        /// </summary>
        public void Dispose()
        {
            DataFeedBuilder.UnSubscribeOnSymbol(Dm.L2Required, Dm.SymbolPlusPostfix, _depth, Dm.IsDemo, Dm.ConnType);
            Post(-1);
        }
    }
}
