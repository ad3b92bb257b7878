/*
 * Exposes a current state value, a change event carrying two states, and a reader-writer lock for
 * guarding access.
 */
using System;
using System.Threading;

namespace ZalraVo.Common.Pattern
{
    public interface IStateProvider<T>
    {
        T Current { get; }

        event Action<T, T> StateChanged;

        ReaderWriterLockSlim Lock { get; }
    }
}
