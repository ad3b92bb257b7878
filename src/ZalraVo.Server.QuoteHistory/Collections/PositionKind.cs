/*
 * Bit flags, combinable with OR, for first, middle and last.
 */
using System;

namespace ZalraVo.Server.QuoteHistory.Collections
{
    [Flags]
    public enum PositionKind : byte
    {
        None = 0,
        First = 1,
        Middle = 2,
        Last = 4
    }
}
