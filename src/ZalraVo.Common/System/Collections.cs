/*
 * Adds dictionary helpers in the System namespace, so they are visible wherever System is
 * imported: fetching a value or creating and storing it when missing, fetching with a default, and
 * updating an existing value or adding a new one. A Foreach extension runs an action over any
 * sequence, and Array<T> holds a shared empty array for each element type.
 */
using System;
using System.Collections.Generic;

namespace System
{
    public static class CollectionExtentions
    {
        public static T GetOrAdd<K, T>(this Dictionary<K, T> dictionary, K key, Func<T> valueProvider)
        {
            T value;
            if (dictionary.TryGetValue(key, out value))
                return value;
            // The provider runs only on a miss, once per call, and its result is stored before
            // being returned.
            value = valueProvider();
            dictionary.Add(key, value);
            return value;
        }

        public static T GetOrAdd<K, T>(this Dictionary<K, T> dictionary, K key)
            where T : new()
        {
            T value;
            if (dictionary.TryGetValue(key, out value))
                return value;
            value = new T();
            dictionary.Add(key, value);
            return value;
        }

        public static T GetOrDefault<K, T>(this Dictionary<K, T> dictionary, K key)
        {
            T value;
            if (dictionary.TryGetValue(key, out value))
                return value;
            return default(T);
        }

        public static T AddOrModify<K, T>(this Dictionary<K, T> dictionary, K key, Func<T> addFunc, Action<T> modifyAction)
        {
            T value;
            if (dictionary.TryGetValue(key, out value))
            {
                // The action receives the stored value itself; for a struct T it gets a copy, so
                // changes do not reach the dictionary.
                modifyAction(value);
                return value;
            }
            value = addFunc();
            dictionary.Add(key, value);
            return value;
        }

        public static void Foreach<T>(this IEnumerable<T> enumerable, Action<T> itemAction)
        {
            foreach (var item in enumerable)
                itemAction(item);
        }
    }
}

namespace ZalraVo.Common.Collections
{
    public class Array<T>
    {
        /// <summary>
        /// One zero-length array per element type, shared by all callers; being empty, it has no
        /// contents to change.
        /// </summary>
        public static readonly T[] Empty = new T[0];

        public Array()
        {
        }
    }
}
