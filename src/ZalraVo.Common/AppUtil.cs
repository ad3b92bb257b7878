/*
 * Returns the directory that holds the program's entry assembly, found by converting its CodeBase
 * URI into a local file path.
 */
using System;
using System.IO;
using System.Reflection;

namespace ZalraVo.Common
{
    public static class AppUtil
    {
        public static string AppLaunchFolder
        {
            get
            {
                Uri uri = new Uri(Assembly.GetEntryAssembly().CodeBase);
                return Path.GetDirectoryName(uri.LocalPath);
            }
        }
    }
}
