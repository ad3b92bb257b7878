/*
 * Adapts a Comparison delegate to the IComparer interface so it can be passed where a comparer
 * object is expected; Compare forwards both arguments unchanged.
 */
using System;
using System.Collections.Generic;

namespace ZalraVo.Common.Collections
{
    public class GenericComparer<T> : IComparer<T>
    {
        private readonly Comparison<T> source;

        public GenericComparer(Comparison<T> source)
        {
            this.source = source;
        }

        public int Compare(T x, T y)
        {
            return source(x, y);
        }
    }
}
