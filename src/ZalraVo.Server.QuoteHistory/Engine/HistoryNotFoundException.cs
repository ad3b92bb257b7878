/*
 * A serializable exception type carrying no message, data or inner exception.
 */
using System;
using ZalraVo.Server.QuoteHistory.Store;

namespace ZalraVo.Server.QuoteHistory.Engine
{
    [Serializable]
    public class HistoryNotFoundException : Exception
    {
        public HistoryNotFoundException()
        {
        }
    }
}
