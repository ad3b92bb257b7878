using System;

namespace SelveRel.OneClickTrading.NET.Core
{
    /// <summary>
    /// A trade error reported by the terminal: its text and the terminal's error code.
    /// </summary>
    internal class MT4Exception : Exception
    {
        internal MT4Exception(string message)
            : base(message)
        {
        }

        internal int Code { get; set; }
    }
}
