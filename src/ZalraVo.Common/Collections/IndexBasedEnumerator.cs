/*
 * Enumerates any IList by position, from index 0 up to the list's Count, and reads each element
 * through the list's indexer when Current is read. An index of -1 means the enumerator is before
 * the start or finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZalraVo.Common.Collections
{
    public class IndexBasedEnumerator<TElement, TList> : IEnumerator<TElement>
        where TList : IList<TElement>
    {
        private int currentIndex;
        private readonly TList list;

        public IndexBasedEnumerator(TList list)
        {
            this.currentIndex = -1;
            this.list = list;
        }

        public void Dispose()
        {
            currentIndex = -1;
        }

        public bool MoveNext()
        {
            // Count is read again on each step, so a list that changes size during enumeration is
            // followed as it stands; after the last element the index falls back to -1.
            if (currentIndex + 1 < list.Count)
            {
                currentIndex++;
                return true;
            }
            currentIndex = -1;
            return false;
        }

        public void Reset()
        {
            currentIndex = -1;
        }

        public TElement Current
        {
            // Before the first MoveNext and after the end, Current yields the type's default value
            // instead of throwing.
            get { return currentIndex == -1 ? default(TElement) : list[currentIndex]; }
        }

        object IEnumerator.Current { get { return Current; } }
    }
}
