/*
 * Turns a storage time level into DateTime format strings. There are two forms: the folder name
 * format for that level alone, and a relative path format that joins the formats of every coarser
 * level down to that one. The path format is applied to a chunk's period start to find its folder.
 * TryParseFolderName reads a single folder name back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZalraVo.Common.Time;

namespace ZalraVo.Server.QuoteHistory.Store.Ntfs
{
    public static class HistoryPath
    {
        /// <summary>
        /// Each level maps to the custom format specifier for its own date part, for example Month1
        /// to "MM", which renders March as "03".
        /// </summary>
        private static readonly Dictionary<TimeInterval, string> folderNameFormatByLevel = new Dictionary<TimeInterval, string>
        {
            { TimeInterval.Year1, "yyyy" },
            { TimeInterval.Month1, "MM" },
            { TimeInterval.Day1, "dd" },
            { TimeInterval.Hour1, "HH" },
            { TimeInterval.Min1, "mm" },
            { TimeInterval.Sec1, "ss" }
        };

        /// <summary>
        /// Static initializers run in textual order, so this table must stay below
        /// folderNameFormatByLevel, which it reads. Each entry joins the coarser formats with the
        /// separator literal.
        /// </summary>
        private static readonly Dictionary<TimeInterval, string> relativePathFormatByLevel = new Dictionary<TimeInterval, string>
        {
            { TimeInterval.Year1, folderNameFormatByLevel[TimeInterval.Year1] },
            { TimeInterval.Month1, folderNameFormatByLevel[TimeInterval.Year1] + @"\\" + folderNameFormatByLevel[TimeInterval.Month1] },
            { TimeInterval.Day1, folderNameFormatByLevel[TimeInterval.Year1] + @"\\" + folderNameFormatByLevel[TimeInterval.Month1] + @"\\" + folderNameFormatByLevel[TimeInterval.Day1] },
            { TimeInterval.Hour1, folderNameFormatByLevel[TimeInterval.Year1] + @"\\" + folderNameFormatByLevel[TimeInterval.Month1] + @"\\" + folderNameFormatByLevel[TimeInterval.Day1] + @"\\" + folderNameFormatByLevel[TimeInterval.Hour1] },
            { TimeInterval.Min1, folderNameFormatByLevel[TimeInterval.Year1] + @"\\" + folderNameFormatByLevel[TimeInterval.Month1] + @"\\" + folderNameFormatByLevel[TimeInterval.Day1] + @"\\" + folderNameFormatByLevel[TimeInterval.Hour1] + @"\\" + folderNameFormatByLevel[TimeInterval.Min1] },
            { TimeInterval.Sec1, folderNameFormatByLevel[TimeInterval.Year1] + @"\\" + folderNameFormatByLevel[TimeInterval.Month1] + @"\\" + folderNameFormatByLevel[TimeInterval.Day1] + @"\\" + folderNameFormatByLevel[TimeInterval.Hour1] + @"\\" + folderNameFormatByLevel[TimeInterval.Min1] + @"\\" + folderNameFormatByLevel[TimeInterval.Sec1] },
        };

        public static string GetRelativePathFormat(TimeInterval storageLevel)
        {
            // Any TimeInterval other than the six listed throws KeyNotFoundException.
            return relativePathFormatByLevel[storageLevel];
        }

        public static bool TryParseFolderName(string folderName, TimeInterval storageLevel, out DateTime result)
        {
            // An invalid name returns false instead of throwing, and the invariant culture keeps
            // the result independent of machine locale.
            return DateTime.TryParseExact(folderName, folderNameFormatByLevel[storageLevel], CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
        }
    }
}
