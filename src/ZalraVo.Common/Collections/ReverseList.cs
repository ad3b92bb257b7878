/*
 * Presents another list in reverse order without copying it, mapping index i to source index
 * length - 1 - i. The length is captured from the source at construction, so the mapping assumes
 * the source keeps that size. Reads and writes through the indexer go straight to the source,
 * while all other mutators throw. Enumeration goes through IndexBasedEnumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZalraVo.Common.Collections
{
    public class ReverseList<TElement, TList> : IList<TElement> where TList : IList<TElement>
    {
        private readonly TList source;
        private readonly int length;

        public ReverseList(TList source)
        {
            this.source = source;
            length = source.Count;
        }

        public IEnumerator<TElement> GetEnumerator()
        {
            return new IndexBasedEnumerator<TElement, ReverseList<TElement, TList>>(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(TElement item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(TElement item)
        {
            return source.Contains(item);
        }

        public void CopyTo(TElement[] array, int arrayIndex)
        {
            source.CopyTo(array, arrayIndex);
            // The source is copied in its own order and then reversed in place over the copied
            // span; a source [a, b, c] copied at arrayIndex 2 leaves slots 2 to 4 as c, b, a.
            Array.Reverse(array, arrayIndex, length);
        }

        public bool Remove(TElement item)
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

        public int IndexOf(TElement item)
        {
            int sourceIndex = source.IndexOf(item);
            if (sourceIndex < 0)
                return -1;
            // Maps the source position into reversed order: in a 5-item list, source index 0
            // becomes 4. Because the source reports its first match, duplicates yield the last
            // position of that value in this view.
            return length - sourceIndex - 1;
        }

        public void Insert(int index, TElement item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public TElement this[int index]
        {
            get
            {
                // Index 0 reads the source's last element: with length 5, index 0 maps to 5 - 0 -
                // 1 = 4.
                return source[length - index - 1];
            }
            set
            {
                source[length - index - 1] = value;
            }
        }
    }
}
