using System.Collections.Generic;

namespace ZalraVo.Common.Collections
{
    /// <summary>
    /// Read-only view of two lists end to end: the items of first, then those of second. Count is
    /// taken at construction, as in CalculatedList.
    /// </summary>
    public class ConcatListAdapter<T> : CalculatedList<T>
    {
        public ConcatListAdapter(IList<T> first, IList<T> second)
            : base(index => index < first.Count ? first[index] : second[index - first.Count], first.Count + second.Count)
        {
        }
    }
}
