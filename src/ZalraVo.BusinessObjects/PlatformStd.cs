/*
 * Holds the shared timestamp text format for logs and journals; ToString uses the current
 * culture's separators.
 */
using System;
using System.Security.Cryptography;

namespace ZalraVo.BusinessObjects
{
    public static class PlatformStd
    {
        public const string LogAndJournalDateTimeFormat = "yyyy/MM/dd HH:mm:ss.fff";
        public static readonly Func<DateTime, string> LogDateTimeFormatAction = (dt) => dt.ToString(LogAndJournalDateTimeFormat);
    }
}
