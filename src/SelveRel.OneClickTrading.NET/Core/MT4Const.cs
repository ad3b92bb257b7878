using System;

namespace SelveRel.OneClickTrading.NET.Core
{
    internal static class MT4Const
    {
        /// <summary>
        /// Zero of the terminal's time values, which count seconds from 1970-01-01 UTC.
        /// </summary>
        internal static readonly DateTime DateTimeStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
