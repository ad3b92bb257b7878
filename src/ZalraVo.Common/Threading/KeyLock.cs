/*
 * Gives one monitor per key and drops the key's entry on release when no other thread is waiting
 * for it. WaitCount counts threads that have found the entry but not yet entered its monitor.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ZalraVo.Common.Threading
{
    public class KeyLock<T>
    {
        private readonly Dictionary<T, Value> locks = new Dictionary<T, Value>();

        public Lock GetLock(T key)
        {
            Value value;
            lock (locks)
            {
                if (!locks.TryGetValue(key, out value))
                {
                    value = new Value();
                    locks.Add(key, value);
                }
                value.WaitCount++;
            }
            // The monitor is entered outside the dictionary lock, so a blocked thread does not
            // hold up other keys; the WaitCount increment keeps the entry from being removed
            // meanwhile.
            Monitor.Enter(value);
            lock (locks)
            {
                value.WaitCount--;
            }
            return new Lock(locks, key, value);
        }

        public struct Lock : IDisposable
        {
            private readonly Dictionary<T, Value> locks;
            private readonly T key;
            private readonly Value value;

            internal Lock(Dictionary<T, Value> locks, T key, Value value)
            {
                this.locks = locks;
                this.key = key;
                this.value = value;
            }

            public void Dispose()
            {
                lock (locks)
                {
                    try
                    {
                        // Because an entry is dropped only with no waiter, a later GetLock never
                        // makes a second monitor for a key still in use.
                        if (value.WaitCount <= 0)
                            locks.Remove(key);
                    }
                    finally
                    {
                        Monitor.Exit(value);
                    }
                }
            }
        }

        internal class Value
        {
            public int WaitCount;
        }
    }
}
