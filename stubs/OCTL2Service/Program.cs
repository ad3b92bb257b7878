// Stand-in for the settings service's host program: serves OCTL2.Contract.IOCTL2Service on the
// loopback address given on the command line until the process is stopped.
using System;
using System.IO;
using System.Threading;

namespace OCTL2.Service
{
    public static class Program
    {
        /// <summary>
        /// Arguments: the address (default http://127.0.0.1:8731/OCTL2Service, what the plug-in's
        /// OCTL2Service.address names) and the data file (default OCTL2Service.xml beside the program).
        /// </summary>
        public static int Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "http://127.0.0.1:8731/OCTL2Service";
            string dataFile = args.Length > 1 ? args[1]
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OCTL2Service.xml");

            using (SettingsService.Open(address, dataFile))
            {
                Console.WriteLine("OCTL2 settings service at {0}, answering from {1}; Ctrl+C stops it", address, dataFile);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
