/*
 * Return the larger or smaller of two values as judged by a comparer; on a tie, both Max and Min
 * return the second argument.
 */
namespace ZalraVo.Common
{
    using System.Collections.Generic;

    public static class ComparerExtensions
    {
        public static T Max<T>(this IComparer<T> comparer, T first, T second)
        {
            return comparer.Compare(first, second) <= 0 ? second : first;
        }

        public static T Min<T>(this IComparer<T> comparer, T first, T second)
        {
            return comparer.Compare(first, second) >= 0 ? second : first;
        }
    }
}
