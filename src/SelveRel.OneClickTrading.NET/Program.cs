/*
 * Starts the trading panel. A static constructor sets up DLL resolving and crash dump paths before
 * anything else runs. Run parses the argument into Parameters and then takes one of two paths.
 * With no window handle it builds only an FdkLevel2. Otherwise RunPanel creates the trading model,
 * attaches the WPF host, connects and subscribes the data feed, and finally starts the background
 * version check. Program.EntryPoint and CtrlAttacher form a separate path that turns a string into
 * a window handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.Permissions;

using SelveRel.Extended;
using SelveRel.OneClickTrading.NET.Core;
using SelveRel.OneClickTrading.NET.ChartModel;

namespace SelveRel.OneClickTrading.NET
{
    internal static class OneClickTraderBuilder
    {
        /// <summary>
        /// Runs once before the class is first used, so the dump file paths are set before Run can
        /// fail.
        /// </summary>
        static OneClickTraderBuilder()
        {
            DllResolver.Initialize();

            String tmp = Environment.GetEnvironmentVariable("TEMP");
            // TEMP is used first and TMP is the fallback. If both are empty, the dump names stay
            // relative paths, as GenerateFileName shows.
            if (String.IsNullOrEmpty(tmp))
            {
                tmp = Environment.GetEnvironmentVariable("TMP");
            }

            String normalName = GenerateFileName(tmp, "normal");
            String fullName = GenerateFileName(tmp, "full");

            Library.WriteNormalDumpOnError(normalName);
            Library.WriteFullDumpOnError(fullName);
        }

        private static String GenerateFileName(String root, String name)
        {
            // Produces names such as "OCTL2 <guid> - full.dmp". The GUID keeps the names distinct
            // from run to run.
            String fileName = String.Format("OCTL2 {0} - {1}.dmp", Guid.NewGuid(), name);
            if (!String.IsNullOrEmpty(root))
            {
                fileName = System.IO.Path.Combine(root, fileName);
            }
            return fileName;
        }

        public static int Run(String argument)
        {
            try
            {
                Parameters par = new Parameters(argument);
                // Hwnd 0 means there is no host window: only the level-2 object is created, and
                // Run returns 0.
                if (par.Hwnd == 0)
                {
                    var l2 = new FdkLevel2(par);
                    return 0;
                }
                RunPanel(par);
            }
            catch (Exception)
            {
                // Any exception during setup becomes the return code 1, while success returns 0.
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// The panel branch of Run. It names WPF types, so it is a method of its own: a runtime
        /// without WPF then fails only here and not in Run as a whole.
        /// </summary>
        private static void RunPanel(Parameters par)
        {
            var oneClickTrader = new OneClickTrader(par);
            var wpfHosterCtrl = new WpfBlackSkin.wpfHosterCtrl();
            var dm = wpfHosterCtrl.Attach(oneClickTrader, DataFeedBuilder.Reconnect);
            dm.FdkVersion = DataFeedBuilder.Version;

            // Reconnect reports whether the symbol was found. Only then is a traffic light still
            // at Empty moved to Yellow.
            var is_symbol_found = DataFeedBuilder.Reconnect(
                    dm.MetaCompany.ToString(),
                    dm.L2Required, dm.IsServerAllowed, dm.IsDemo, dm.ConnType, dm.SymbolPostfix, dm.SymbolPlusPostfix
                );
            if (is_symbol_found && dm.TrafficLightVal == TrafficLightEnum.Empty)
                dm.TrafficLightVal = TrafficLightEnum.Yellow;

            // Ticks are subscribed first, then the symbol at the configured depth. Depth changes
            // are enabled only after both subscriptions are made.
            oneClickTrader.SubscribeOnTick();
            DataFeedBuilder.SubscribeOnSymbol(dm.L2Required, dm.SymbolPlusPostfix, dm.MarketDepth, 
                dm.IsDemo, dm.IsServerAllowed, dm.ConnType);
            dm.IsChangeSubscriptionDepthAllowed = true;
            // The version check runs on its own thread, so RunPanel returns without waiting for
            // it.
            VersionChecker.CheckVersion();
        }

    }

    public class Program
    {
        public static int EntryPoint(String str)
        {
            CtrlAttacher attacher = new CtrlAttacher();
            // Convert.ToInt32 throws on a string that is not numeric, and EntryPoint does not
            // catch it.
            Int32 parentHwnd = Convert.ToInt32(str);
            attacher.Init(parentHwnd);

            return 0;
        }

    }

    public class CtrlAttacher
    {
        public void Init(Int32 parentHwnd)
        {
        }

        public static Int32 FindWnd()
        {
            // Lists processes named "terminal" and reads each one's main window handle; the method
            // returns 0 in every case.
            System.Diagnostics.Process[] procList = System.Diagnostics.Process.GetProcessesByName("terminal");

            foreach (var proc in procList)
            {
                IntPtr mainWndHandle = proc.MainWindowHandle;
                var flgh = mainWndHandle != IntPtr.Zero;
            }
            return 0;
        }
    }
}
