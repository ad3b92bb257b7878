/*
 * Appends timestamped lines to a daily log file in a Logs folder beside the assembly that contains
 * Configuration, creating the folder on first use. Writes are serialized by one lock, and any
 * failure is swallowed, so logging never throws to the caller. LogFdkDir offers an FDK subfolder,
 * created on demand.
 */
using System;
using System.IO;
using System.Reflection;
using SelveRel.OneClickTrading.NET.Core.Settings;

namespace SelveRel.OneClickTrading.NET.Core.LogWriter
{
    public static class LogFileWriter
    {
        private static string _logDir;

        private static object _syncObj;

        private static string LogDir
        {
            get
            {
                // The static constructor sets an empty string, so the first access computes the
                // path and caches it; this check runs outside the lock.
                if (string.IsNullOrEmpty(_logDir))
                {
					var assembly = typeof(Configuration).Assembly;
                    _logDir = Path.Combine(Path.GetDirectoryName(assembly.Location), "Logs");
                    if (!Directory.Exists(_logDir))
                        Directory.CreateDirectory(_logDir);
                }
                return _logDir;
            }
        }

        public static string LogFdkDir
        {
            get
            {
                string fdkDir = Path.Combine(LogDir, "FDK");
                if (!Directory.Exists(fdkDir))
                    Directory.CreateDirectory(fdkDir);
                return fdkDir;
            }
        }

        private static string LogFilePath
        {
            get
            {
                // The name is OCTL2- plus the local date as yyyy-MM-dd plus .log, so each local
                // day writes to a new file.
                var fileName = string.Format(@"{0}-{1}{2}", "OCTL2", DateTime.Now.Date.ToString("yyyy-MM-dd"), ".log");
                return Path.Combine(LogDir, fileName);
            }
        }
        
        static LogFileWriter()
        {
            _logDir = string.Empty;
            _syncObj = new object();
        }

        public static void WriteToLog(string msg)
        {
            try
            {
                lock (_syncObj)
                {
                    // AppendText creates the file if it is missing, and the using block closes it
                    // after every line.
                    using (StreamWriter w = File.AppendText(LogFilePath))
                    {
                        w.WriteLine(String.Format("{0, -28} {1}", DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss.FFFF"), msg));
                    }
                }
            }
            catch
            {
            }
        }
    }
}
