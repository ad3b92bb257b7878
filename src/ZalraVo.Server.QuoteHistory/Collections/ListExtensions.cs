/*
 * Extension helpers for lists sorted ascending by a key selector: in-place reversal, binary
 * searches that find any, first or last match, the first greater or greater-or-equal item and the
 * last lesser item, and range extraction built on those searches. The range-taking methods first
 * turn each key into a three-way code: -1 before startFrom, 0 inside, and 1 once takeWhile rejects
 * it. They then binary-search that code for 0, so the list must be ordered so the codes run as
 * -1s, then 0s, then 1s. The enumerable BinaryTake streams across a sequence of such lists. It
 * uses EnumerationStatus to track whether the start has been found and whether the last list has
 * been reached.
 */
using System;
using System.Collections.Generic;

namespace ZalraVo.Server.QuoteHistory.Collections
{
    public static class ListExtensions
    {
        /// <summary>
        /// Reverses the whole list in place and returns the same instance, so calls can be chained.
        /// </summary>
        public static IList<T> Reverse<T>(this IList<T> list)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            return list.Reverse(0, list.Count);
        }

        /// <summary>
        /// Swaps items pairwise from both ends of [index, index + length) toward the middle. A
        /// length of 0 or 1 leaves the list unchanged because i is not below j. Example: index 1,
        /// length 4 over [a,b,c,d,e,f] swaps b/e then c/d, giving [a,e,d,c,b,f].
        /// </summary>
        public static IList<T> Reverse<T>(this IList<T> list, int index, int length)
        {
            ValidateSearchParams(list, index, length);
            for (int i = index, j = index + length - 1; i < j; i++, j--)
            {
                var tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
            return list;
        }

        /// <summary>
        /// Standard binary search over [index, index + length), which must be sorted ascending by
        /// keySelector under Comparer&lt;TKey&gt;.Default. With duplicate keys it returns whichever
        /// match it meets first, not necessarily the first or last one. When nothing matches it
        /// returns ~start, where start is the insertion point. Example: keys [1,3,5] and value 4
        /// end with start 2, giving -3.
        /// </summary>
        public static int BinarySearch<TElement, TKey>(this IList<TElement> list, TKey value, 
            int index, int length, Func<TElement, TKey> keySelector)
        {
            ValidateSearchParams(list, index, length);

            int start = index;
            int end = index + length - 1;

            var comparer = Comparer<TKey>.Default;

            while (start <= end)
            {
                // Adding half the distance to start, rather than computing (start + end) / 2,
                // keeps the sum from overflowing int for very large indexes.
                int mid = start + ((end - start) / 2);
                TKey midValue = keySelector(list[mid]);
                int comparison = comparer.Compare(value, midValue);
                if (comparison < 0)
                    end = mid - 1;
                else if (comparison > 0)
                    start = mid + 1;
                else
                    return mid;
            }

            return ~start;
        }
 
        /// <summary>
        /// The length is Count - index, so an index above Count gives a negative length that
        /// validation rejects.
        /// </summary>
        public static int BinarySearch<TElement, TKey>(this IList<TElement> list, TKey value,
            int index, Func<TElement, TKey> keySelector)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            return list.BinarySearch(value, index, list.Count - index, keySelector);
        }

        public static int BinarySearch<TElement, TKey>(this IList<TElement> list, TKey value,
            Func<TElement, TKey> keySelector)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            return list.BinarySearch(value, 0, list.Count, keySelector);
        }

        /// <summary>
        /// On a match the upper bound moves to mid rather than mid - 1, so the match stays in range
        /// while earlier duplicates are still sought. Because mid rounds down, the range always
        /// shrinks and ends when start equals end. Example: keys [1,2,2,2,3], value 2: mid 2
        /// matches, end 2; mid 1 matches, end 1; mid 0 is smaller, start 1; start equals end on a
        /// match, so it returns 1.
        /// </summary>
        public static int BinarySearchFirst<TElement, TKey>(this IList<TElement> list, TKey value,
            int index, int length, Func<TElement, TKey> keySelector)
        {
            ValidateSearchParams(list, index, length);

            int start = index;
            int end = index + length - 1;
            var comparer = Comparer<TKey>.Default;
            while (start <= end)
            {
                int mid = start + ((end - start) / 2);
                TKey midValue = keySelector(list[mid]);
                int comparison = comparer.Compare(value, midValue);
                if (comparison < 0)
                    end = mid - 1;
                else if (comparison > 0)
                    start = mid + 1;
                else
                {
                    if (start == end)
                        return start;
                    end = mid; // keep searching downwards for more matches   
                }
            }

            return ~start; // the bitwise complement of the index of the next element that is larger than item or, if there is no larger element, the bitwise complement of Count.
        }

        public static int BinarySearchFirst<TElement, TKey>(this IList<TElement> list, TKey value, 
            int index, Func<TElement, TKey> keySelector)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            return list.BinarySearchFirst(value, index, list.Count - index, keySelector); 
        }

        public static int BinarySearchFirst<TElement, TKey>(this IList<TElement> list, TKey value,
            Func<TElement, TKey> keySelector)
        {
            return list.BinarySearchFirst(value, 0, keySelector);
        }

        /// <summary>
        /// Mirror of BinarySearchFirst: mid rounds up, and a match moves start to mid, keeping the
        /// match while climbing toward later duplicates. Example: keys [1,2,2,2,3], value 2: mid 2
        /// matches, start 2; mid 3 matches, start 3; mid 4 is larger, end 3; mid equals start on a
        /// match, so it returns 3.
        /// </summary>
        public static int BinarySearchLast<TElement, TKey>(this IList<TElement> list, TKey value,
            int index, int length, Func<TElement, TKey> keySelector)
        {
            ValidateSearchParams(list, index, length);

            int start = index;
            int end = index + length - 1;

            var comparer = Comparer<TKey>.Default;
            while (start <= end)
            {
                int mid = start + ((end - start + 1) / 2);
                TKey midValue = keySelector(list[mid]);
                int comparison = comparer.Compare(value, midValue);
                if (comparison < 0)
                    end = mid - 1;
                else if (comparison > 0)
                    start = mid + 1;
                else
                {
                    // Because mid rounds up, it equals start only once start and end meet, so this
                    // is the single match left.
                    if (mid == start)
                        return start;
                    start = mid; // keep searching upwards for more matches
                }
            }

            return ~start; // the bitwise complement of the index of the next element that is larger than item or, if there is no larger element, the bitwise complement of Count.
        }

        public static int BinarySearchLast<TElement, TKey>(this IList<TElement> list, TKey value, 
            int index, Func<TElement, TKey> keySelector)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            return list.BinarySearchLast(value, index, list.Count - index, keySelector);
        }

        public static int BinarySearchLast<TElement, TKey>(this IList<TElement> list, TKey value,
            Func<TElement, TKey> keySelector)
        {
            return list.BinarySearchLast(value, 0, keySelector);
        }

        /// <summary>
        /// Moves start past every item whose key is less than or equal to value, so start ends on
        /// the first key strictly greater. Example: keys [1,2,2,3], value 2 ends with start 3. The
        /// result is complemented only when start reaches list.Count, so a range ending before the
        /// list does returns index + length uncomplemented when nothing in it is greater.
        /// </summary>
        public static int BinarySearchFirstGreater<TElement, TKey>(this IList<TElement> list, TKey value,
            int index, int length, Func<TElement, TKey> keySelector)
        {
            ValidateSearchParams(list, index, length);

            int start = index;
            int end = index + length - 1;
            var comparer = Comparer<TKey>.Default;
            while (start <= end)
            {
                int mid = start + ((end - start) / 2);
                TKey midValue = keySelector(list[mid]);
                int comparison = comparer.Compare(value, midValue);
                if (comparison < 0)
                    end = mid - 1;
                else
                    start = mid + 1; // Not important that on last step start can `mark` wrong item(with value == startFrom)
            }
            if (start >= list.Count)
                return ~start;
            return start;
        }

        public static int BinarySearchFirstGreater<TElement, TKey>(this IList<TElement> list, TKey value, int index, 
            Func<TElement, TKey> keySelector)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            return list.BinarySearchFirstGreater(value, index, list.Count-index, keySelector);
        }

        public static int BinarySearchFirstGreater<TElement, TKey>(this IList<TElement> list, TKey value,
            Func<TElement, TKey> keySelector)
        {
            return list.BinarySearchFirstGreater(value, 0, keySelector);
        }

        /// <summary>
        /// Same walk as BinarySearchFirstGreater, except equal keys also pull the upper bound down,
        /// so searchStart ends on the first key at or above value. Example: keys [1,3,5] with value
        /// 3 end at 1; with value 9 they end at 3, which equals Count and is returned as ~3.
        /// </summary>
        public static int BinarySearchFirstGreaterOrEqual<TElement, TKey>(this IList<TElement> list, TKey value,
            int index, int length, Func<TElement, TKey> keySelector)
        {
            ValidateSearchParams(list, index, length);

            int searchStart = index;
            int searchEnd = index + length - 1;
            var comparer = Comparer<TKey>.Default;
            while (searchStart <= searchEnd)
            {
                int midPos = searchStart + ((searchEnd - searchStart) / 2);
                TKey midValue = keySelector(list[midPos]);
                int comparison = comparer.Compare(value, midValue);
                if (comparison <= 0) // equality
                    searchEnd = midPos - 1;
                else
                    searchStart = midPos + 1;
            }
            if (searchStart >= list.Count)
                return ~searchStart; // not found
            return searchStart;
        }

        public static int BinarySearchFirstGreaterOrEqual<TElement, TKey>(this IList<TElement> list, TKey value,
            int index, Func<TElement, TKey> keySelector)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            return list.BinarySearchFirstGreaterOrEqual(value, index, list.Count - index, keySelector);
        }

        public static int BinarySearchFirstGreaterOrEqual<TElement, TKey>(this IList<TElement> list, TKey value,
            Func<TElement, TKey> keySelector)
        {
            return list.BinarySearchFirstGreaterOrEqual(value, 0, keySelector);
        }

        /// <summary>
        /// The item just before the first key at or above value is the last lesser one. Example
        /// over keys [1,3,5]: value 4 gives 2 and returns 1; value 0 gives 0, so no item is lesser;
        /// value 9 gives ~3, every key is lesser, and it returns 2.
        /// </summary>
        public static int BinarySearchLastLesser<TElement, TKey>(this IList<TElement> list, TKey value,
            int index, int length, Func<TElement, TKey> keySelector)
        {
            var firtsGreaterOrEqual = list.BinarySearchFirstGreaterOrEqual(value, index, length, keySelector);
            int i = index + length - 1;
            if (firtsGreaterOrEqual > index)
                return firtsGreaterOrEqual - 1;
            // No key in the range is lesser. The complement ~(index - 1) equals -index, which for
            // index 0 would be 0 and read as a found position, hence -1 there.
            if (firtsGreaterOrEqual == index)
            {
                if (index > 0)
                    return ~(index - 1);
                else
                    return -1;
            }
            //firtsGreaterOrEqual < 0
            var nextIndex = ~firtsGreaterOrEqual;
            // A negative search result means every item up to list.Count is lesser, so the last
            // index of the range is the answer.
            if (nextIndex == i + 1) //not found, but we got item that greater or equal( greater case - nextIndex == list.Count)
                return i;
            return firtsGreaterOrEqual;
        }

        public static int BinarySearchLastLesser<TElement, TKey>(this IList<TElement> list, TKey value,
            int index, Func<TElement, TKey> keySelector)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            return list.BinarySearchLastLesser(value, index, list.Count - index, keySelector);
        }

        public static int BinarySearchLastLesser<TElement, TKey>(this IList<TElement> list, TKey value,
            Func<TElement, TKey> keySelector)
        {
            return list.BinarySearchLastLesser(value, 0, list.Count, keySelector);
        }

        /// <summary>
        /// Maps every item to a three-way code: -1 while its key is below startFrom, 1 when
        /// takeWhile rejects the key, else 0. It then binary-searches those codes for the first and
        /// last 0. This works only when the keys ascend and takeWhile keeps failing after the first
        /// key it rejects. Example: keys [1,2,3,4,5], startFrom 2, takeWhile k &lt;= 4 give codes
        /// [-1,0,0,0,1], so the result is 1 inclusive to 4 exclusive.
        /// </summary>
        public static bool BinaryGetIndexRange<TSource, TKey>(this IList<TSource> list, Func<TSource, TKey> keySelector,
            TKey startFrom, Predicate<TKey> takeWhile, out int startIndexInclusive, out int stopIndexExclusive)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            if (list.Count > 0)
            {
                var comparer = Comparer<TKey>.Default;

                Func<TSource, int> searchFunc = item =>
                {
                    var item_key = keySelector.Invoke(item);
                    if (comparer.Compare(item_key, startFrom) < 0)
                        return -1;
                    if (!takeWhile.Invoke(item_key))
                        return 1;
                    return 0;
                };

                int startPoint = list.BinarySearchFirst(0, searchFunc);
                if (startPoint >= 0)
                {
                    // The last 0 is searched for only from startPoint on, since everything before
                    // it is already known to be coded -1.
                    int stopPoint = list.BinarySearchLast(0, startPoint, searchFunc);
                    if (stopPoint >= 0)
                    {
                        startIndexInclusive = startPoint;
                        stopIndexExclusive = stopPoint + 1;
                        return true;
                    }
                }
            }

            // For an empty list or one with no item coded 0, both bounds are -1 and false is
            // returned.
            startIndexInclusive = -1;
            stopIndexExclusive = -1;
            return false;
        }

        /// <summary>
        /// Reuses BinaryGetIndexRange by passing its own code function as the key selector, with
        /// startFrom 0 and takeWhile x == 0; the inner mapping then reproduces the same -1, 0 and 1
        /// codes. For a descending source the first test is flipped, so keys above startFrom count
        /// as before the range. Example: descending keys [9,7,5,3,1], startFrom 7, takeWhile k
        /// &gt;= 3 give codes [-1,0,0,0,1] and the items 7, 5, 3.
        /// </summary>
        public static IList<TSource> BinaryTake<TSource, TKey>(this IList<TSource> sortedSource, bool sourceAscending,
            Func<TSource, TKey> keySelector, TKey startFrom, Predicate<TKey> takeWhile)
        {
            var comparer = Comparer<TKey>.Default;
            Func<TSource, int> searchFunc;
            if (sourceAscending)
                searchFunc = item =>
                {
                    var item_key = keySelector.Invoke(item);
                    if (comparer.Compare(item_key, startFrom) < 0)
                        return -1;
                    if (!takeWhile.Invoke(item_key))
                        return 1;
                    return 0;
                };
            else
                searchFunc = item =>
                {
                    var item_key = keySelector.Invoke(item);
                    if (comparer.Compare(item_key, startFrom) > 0)
                        return -1;
                    if (!takeWhile.Invoke(item_key))
                        return 1;
                    return 0;
                };

            int startIndexInclusive;
            int stopIndexExclusive;
            if (!sortedSource.BinaryGetIndexRange(searchFunc, 0, x => x==0 , out startIndexInclusive,
                out stopIndexExclusive))
                return Common.Collections.Array<TSource>.Empty;
            return new Common.Collections.RangeList<TSource, IList<TSource>>(sortedSource, startIndexInclusive, stopIndexExclusive - startIndexInclusive);
        }

        /// <summary>
        /// Streams items from a sequence of lists, each sorted ascending, starting at startFrom and
        /// stopping once takeWhile fails. In descending mode the codes are flipped (keys above
        /// startFrom become 1, rejected keys -1), so they still run -1, 0, 1 inside an ascending
        /// list, and each list is read from its end backward. Being an iterator, it runs no search
        /// until the result is enumerated. Example: ascending lists [1,2,3], [4,5,6], [7,8] with
        /// startFrom 2 and takeWhile k &lt;= 6 yield 2 through 6.
        /// </summary>
        public static IEnumerable<TElement> BinaryTake<TElement, TKey>(this IEnumerable<IList<TElement>> source,
            bool ascending,
            Func<TElement, TKey> keySelector, TKey startFrom, Predicate<TKey> takeWhile)
        {
            var comparer = Comparer<TKey>.Default;
            var status = EnumerationStatus.Begin;

            Func<TElement, int> searchFunc;
            if (ascending)
                searchFunc = item =>
                {
                    var item_key = keySelector.Invoke(item);
                    if (comparer.Compare(item_key, startFrom) < 0)
                        return -1;
                    if (!takeWhile.Invoke(item_key))
                        return 1;
                    return 0;
                };
            else
                searchFunc = item =>
                {
                    var item_key = keySelector.Invoke(item);
                    if (comparer.Compare(item_key, startFrom) > 0)
                        return 1;
                    if (!takeWhile.Invoke(item_key))
                        return -1;
                    return 0;
                };

            foreach (var list in source)
            {
                if (list.Count == 0)
                    continue;

                int startIndex = 0;
                int endIndex = list.Count - 1;

                // Until the start is found, each list is searched for it, and lists lying wholly
                // before startFrom are skipped.
                if (status == EnumerationStatus.Begin)
                {
                    if (ascending)
                    {
                        startIndex = list.BinarySearchFirstGreaterOrEqual(0, searchFunc);
                        if (startIndex < 0)
                            continue;
                    }
                    else
                    {
                        // Trims items above startFrom off the end. A result of 0 means the whole
                        // list is above it; a negative result means none is, so endIndex stays on
                        // the last item.
                        var firstGreater = list.BinarySearchFirstGreater(0, searchFunc);
                        if (firstGreater == 0)
                            continue;
                        if (firstGreater > 0)
                            endIndex = firstGreater - 1;
                    }
                    status = EnumerationStatus.Read;
                }

                // This also runs for the list where the start was just found, so one list can hold
                // both the start and the stop.
                if (status != EnumerationStatus.Begin)
                {
                    if (ascending)
                    {
                        // The first item coded 1 is where takeWhile fails; if it is at index 0,
                        // nothing from this list is taken and no later list is read.
                        var stopIndex = list.BinarySearchFirstGreater(0, searchFunc);
                        if (stopIndex == 0)
                            yield break;
                        if (stopIndex > 0)
                        {
                            endIndex = stopIndex - 1;
                            status = EnumerationStatus.End;
                        }
                    }
                    else
                    {
                        // Items before the first code of 0 or more fail takeWhile; when that index
                        // is above 0, this list is the last one read.
                        startIndex = list.BinarySearchFirstGreaterOrEqual(0, searchFunc);
                        if (startIndex < 0)
                            continue;
                        if (startIndex > 0)
                            status = EnumerationStatus.End;
                    }
                }

                if (ascending)
                {
                    for (int i = startIndex; i <= endIndex; i++)
                        yield return list[i];
                }
                else
                {
                    // Walking from endIndex down to startIndex yields the items in descending key
                    // order.
                    for (int i = endIndex; i >= startIndex; i--)
                        yield return list[i];
                }

                if (status == EnumerationStatus.End)
                    yield break;
            }
        }

        /// <summary>
        /// Rejects a null list, a negative index or length, and a range running past Count. Writing
        /// the last test as Count - index &lt; length avoids the overflow that index + length could
        /// hit. Example: Count 5, index 3, length 3 throws, while length 2 passes.
        /// </summary>
        private static void ValidateSearchParams<TElement>(ICollection<TElement> list, int index, int length)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            if (index < 0)
                throw new ArgumentOutOfRangeException("index");

            if (length < 0)
                throw new ArgumentOutOfRangeException("length");

            if (list.Count - index < length)
                throw new ArgumentException();
        }

        /// <summary>
        /// Begin means the start is not yet found, Read means items are being taken, and End means
        /// the current list holds the stop, so enumeration ends after it is yielded.
        /// </summary>
        private enum EnumerationStatus
        {
            Begin = 0,
            Read = 1,
            End = 2,
        }
    }
}
