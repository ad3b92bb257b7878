/*
 * Describes a disposable unit of work that is committed or rolled back, with commits exposed as an
 * observable signal.
 */
using System;
using System.Reactive;


namespace ZalraVo.Server.QuoteHistory.Store
{
    public interface ITransaction : IDisposable
    {
        void Commit();
        void Rollback();
        IObservable<Unit> WhenCommitted {get;}
    }
}
