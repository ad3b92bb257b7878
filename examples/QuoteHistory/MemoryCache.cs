using System;
using System.Collections.Concurrent;
using ZalraVo.Server.QuoteHistory.Caching;

namespace QuoteHistory
{
    /// <summary>
    /// The host's ICache: one dictionary in memory, shared by the wrappers, each of which puts its
    /// prefix before the key. A null value is handed back but not kept.
    /// </summary>
    public class MemoryCache : ICache
    {
        private readonly ConcurrentDictionary<string, object> items;
        private readonly string prefix;

        public MemoryCache() : this(new ConcurrentDictionary<string, object>(), string.Empty)
        {
        }

        private MemoryCache(ConcurrentDictionary<string, object> items, string prefix)
        {
            this.items = items;
            this.prefix = prefix;
        }

        public object GetOrAdd(string key, Func<string, object> valueFactory)
        {
            object value;
            if (items.TryGetValue(prefix + key, out value))
                return value;
            value = valueFactory(key);
            if (value != null)
                items[prefix + key] = value;
            return value;
        }

        public void AddOrUpdate(string key, object value)
        {
            items[prefix + key] = value;
        }

        public void Remove(string key)
        {
            object value;
            items.TryRemove(prefix + key, out value);
        }

        public ICache CreateWrapper(string keyPrefix)
        {
            return new MemoryCache(items, prefix + keyPrefix + "/");
        }
    }
}
