/*
 * Presents a read-only window over another list, starting at a given index and spanning a given
 * length, reading through to the source without copying. The length is clamped once at
 * construction, using the source's Count at that moment, so the window ends no later than the
 * source did then. Indexes into the window are offsets from start, and enumeration goes through
 * IndexBasedEnumerator over the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZalraVo.Common.Collections
{
    public class RangeList<TSource, TList> : IList<TSource>
        where TList : IList<TSource>
    {
        private readonly TList source;
        private readonly int start;
        private readonly int length;
        private readonly int end;

        public RangeList(TList source)
            : this(source, 0, source.Count)
        {
        }

        public RangeList(TList source, int start, int length)
        {
            this.source = source;
            this.start = start;
            // With a source of 10 items, start 7 and length 5, length becomes min(5, 10 - 7) = 3,
            // so the window covers source indexes 7 to 9 and end is 10.
            this.length = Math.Min(length, source.Count - start);
            this.end = this.start + this.length;
        }

        public IEnumerator<TSource> GetEnumerator()
        {
            return new IndexBasedEnumerator<TSource, RangeList<TSource, TList>>(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(TSource item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(TSource item)
        {
            return IndexOf(item) >= 0;
        }

        public void CopyTo(TSource[] array, int arrayIndex)
        {
            // Copies the window in order into the array, starting at arrayIndex.
            for (int i = start; i < end; i++)
            {
                array[arrayIndex] = source[i];
                arrayIndex++;
            }
        }

        public bool Remove(TSource item)
        {
            throw new NotSupportedException();
        }

        public int Count
        {
            get { return length; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public int IndexOf(TSource item)
        {
            var comparer = EqualityComparer<TSource>.Default;
            // Scans source indexes start to end - 1 and returns the match as an offset within the
            // window; a match at source index 8 with start 7 gives 1.
            for (int i = start; i < end; i++)
                if (comparer.Equals(source[i], item))
                    return i - start;
            return -1;
        }

        public void Insert(int index, TSource item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public TSource this[int index]
        {
            get
            {
                // Only the upper bound is checked here; a negative index reaches the source as
                // start + index.
                if (index >= length)
                    throw new IndexOutOfRangeException();
                return source[start + index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }
    }
}
