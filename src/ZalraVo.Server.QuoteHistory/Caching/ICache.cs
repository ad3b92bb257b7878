/*
 * String-keyed object cache offering get-or-add through a factory, update, removal, and wrappers
 * that apply a key prefix.
 */
using System;
using System.Collections.Concurrent;

namespace ZalraVo.Server.QuoteHistory.Caching
{
    public interface ICache
    {
        object GetOrAdd(string key, Func<string, object> valueFactory);
        void AddOrUpdate(string key, Object value);
        void Remove(string key);
        ICache CreateWrapper(string keyPrefix);
    }
}
