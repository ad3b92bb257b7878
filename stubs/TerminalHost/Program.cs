// Stand-in for the trading terminal's start of the plug-in, which cannot be had: loads the
// plug-in's DLL, calls OneClickTraderBuilder.Run by name as a CLR host does, plays the native side
// for the DllPath it passes and the trading server behind the feed, then reads typed commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelveRel.Extended;
using SelveRel.Lrp;

namespace TerminalHost
{
    public static class Program
    {
        /// <summary>
        /// Arguments are Key=Value: any of Run's keys (Hwnd=0 selects the level-2 service), and
        /// Plugin (the plug-in's DLL, default beside this program), Server (the trading server's
        /// address:port, default 127.0.0.1:5001) and Symbols (its symbols, default EURUSD,GBPUSD,USDJPY).
        /// </summary>
        public static int Main(string[] args)
        {
            string self = typeof(Program).Assembly.Location;
            var parameters = new Dictionary<string, string>
            {
                { "Handle", "1" }, { "DllPath", self }, { "IsServerAllowed", "1" }, { "Symbol", "EURUSD" },
                { "AccountNumber", "100" }, { "TimeFrame", "60" }, { "Digits", "5" }, { "AccountServer", "SelveRel-Demo" },
                { "TerminalCompany", "SelveRel Ltd." }, { "AccountCompany", "SelveRel Ltd." }, { "IsCrypto", "0" }, { "IsDemo", "1" },
                { "MarginCalcMode", "0" }, { "LotSize", "100000" }, { "TickSize", "0.00001" }, { "Precision", "5" }, { "Hwnd", "0" },
                { "Plugin", System.IO.Path.Combine(System.IO.Path.GetDirectoryName(self), "SelveRel.OneClickTrading.NET.dll") },
                { "Server", "127.0.0.1:5001" }, { "Symbols", "EURUSD,GBPUSD,USDJPY" }
            };
            foreach (string arg in args)
            {
                int split = arg.IndexOf('=');
                parameters[arg.Substring(0, Math.Max(split, 0))] = arg.Substring(split + 1);
            }
            string plugin = Take(parameters, "Plugin");
            TradingServer server = Terminal.CreateServer(Take(parameters, "Server"), Take(parameters, "Symbols"));

            Action<string> print = Console.WriteLine;
            var bridge = new NativeBridge(print);
            LocalClient.Register(parameters["DllPath"], bridge.Invoke);
            var terminal = new Terminal(bridge, server, int.Parse(parameters["Handle"]), print);

            string argument = string.Join("|", parameters.Select(pair => pair.Key + "=" + pair.Value));
            MethodInfo run = Assembly.LoadFrom(plugin).GetType("SelveRel.OneClickTrading.NET.OneClickTraderBuilder")
                .GetMethod("Run", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            print(string.Format("Run({0}) returned {1}", argument, run.Invoke(null, new object[] { argument })));

            string line;
            while ((line = Console.ReadLine()) != null && terminal.Execute(line))
            {
            }
            if (line == null)
                terminal.Execute("quit");
            return 0;
        }

        private static string Take(Dictionary<string, string> parameters, string key)
        {
            string value = parameters[key];
            parameters.Remove(key);
            return value;
        }
    }
}
