/*
 * Defines a two-level history store. The top level lists, creates, deletes and renames one store
 * per symbol. Each symbol store opens bar or tick file chunk stores and begins transactions.
 */
using System;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using ZalraVo.Common.Time;

namespace ZalraVo.Server.QuoteHistory.Store
{
    public interface IHistoryStore : IDisposable
    {
        string[] ListSymbols();
        ISymbolHistoryStore CreateSymbolHistoryStore(string symbol);
        bool DeleteSymbolHistoryStore(string symbol);
        void RenameSymbolHistoryStore(string oldSymbol, string newSymbol);
    }


    public interface ISymbolHistoryStore : IDisposable
    {
        IFileChunkStore CreateBarStore(Periodicity periodicity, FxPriceType priceType, TimeInterval storageLevel);
        IFileChunkStore CreateTickStore(bool includeLevel2, TimeInterval storageLevel);
        /// <summary>
        /// The returned transaction has the same type as the optional transaction parameter on
        /// chunk store writes, deletes and metadata reads.
        /// </summary>
        ITransaction CreateTransaction();
    }
}
