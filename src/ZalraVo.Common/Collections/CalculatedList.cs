/*
 * Presents a read-only list whose elements are not stored but produced on demand by a supplied
 * function from their index, with the count fixed at construction. Enumeration goes through
 * IndexBasedEnumerator, which reads the indexer for each position, so the function runs again on
 * every read and every pass. Every mutating member throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZalraVo.Common.Collections
{
    public class CalculatedList<T> : IList<T>
    {
        private readonly Func<int, T> indexer;
        private readonly int count;

        public CalculatedList(Func<int, T> indexer, int count)
        {
            this.indexer = indexer;
            this.count = count;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new IndexBasedEnumerator<T, CalculatedList<T>>(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            if (arrayIndex < 0)
                throw new ArgumentOutOfRangeException("arrayIndex");
            // Rejects a destination too small to hold all count elements from arrayIndex on; with
            // a 10-slot array, arrayIndex 7 and count 4, 10 - 7 = 3 < 4 throws.
            if (array.Length - arrayIndex < count)
                throw new ArgumentException();

            for (int i = 0; i < count; i++)
            {
                array[arrayIndex] = indexer(i);
                arrayIndex++;
            }
        }

        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }

        public int Count
        {
            get { return count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Calls the function for each position from 0 until the default equality comparer matches,
        /// so Contains may call it up to count times.
        /// </summary>
        public int IndexOf(T item)
        {
            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < count; i++)
                if (comparer.Equals(indexer(i), item))
                    return i;
            return -1;
        }

        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public T this[int index]
        {
            get
            {
                // The index reaches the function unchecked; any range checking is left to the
                // function.
                return indexer(index);
            }
            set
            {
                throw new NotSupportedException();
            }
        }
    }
}
