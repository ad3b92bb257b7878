/*
 * Tests for the read-only list views, the size-capped queue, the keyed collection, the pair type,
 * and the dictionary, flag and comparer helpers. The views wrap either a shared static list
 * holding 0 to 9 or a function of the index. None of them writes to the source, so every test can
 * read the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraVo.Common.Collections;
using Xunit;

namespace ZalraVo.Common.Tests
{
    public class ListViewTests
    {
        static readonly List<int> source = Enumerable.Range(0, 10).ToList();

        [Fact]
        public void ViewsReadTheSourceWithoutCopyingIt()
        {
            // RangeList takes a start and a count and stops at the source's end, so start 8 with
            // count 5 yields only 8 and 9. The reverse view reads 2 to 5 backwards, and
            // CalculatedList yields f(0) to f(3). IndexOf gives positions within the view.
            var range = new RangeList<int, List<int>>(source, 8, 5);
            var reverse = new ReverseList<int, RangeList<int, List<int>>>(new RangeList<int, List<int>>(source, 2, 4));
            var squares = new CalculatedList<int>(i => i * i, 4);

            Assert.Equal(new[] { 8, 9 }, range);
            Assert.Equal(1, range.IndexOf(9));
            Assert.Equal(new[] { 5, 4, 3, 2 }, reverse);
            Assert.Equal(3, reverse.IndexOf(2));
            Assert.Equal(new[] { 0, 1, 4, 9 }, squares);
            Assert.True(squares.Contains(9));

            var copy = new int[6];
            // Each copy starts at its offset: the reverse view fills slots 1 to 4, then the range
            // overwrites slots 4 and 5.
            reverse.CopyTo(copy, 1);
            range.CopyTo(copy, 4);
            Assert.Equal(new[] { 0, 5, 4, 3, 8, 9 }, copy);
        }

        [Fact]
        public void ViewsRefuseChangesAndReadsPastTheirEnd()
        {
            IList<int> range = new RangeList<int, List<int>>(source, 2, 3);
            IList<int> squares = new CalculatedList<int>(i => i * i, 2);

            // Index 3 is past the three-item view, and writes through IList fail. Copying two
            // items from offset 1 into a two-slot array is refused.
            Assert.Throws<IndexOutOfRangeException>(() => range[3]);
            Assert.Throws<NotSupportedException>(() => range.Add(1));
            Assert.Throws<NotSupportedException>(() => squares[0] = 1);
            Assert.Throws<NotSupportedException>(() => new ReverseList<int, List<int>>(source).RemoveAt(0));
            Assert.Throws<ArgumentException>(() => squares.CopyTo(new int[2], 1));
        }

        [Fact]
        public void LimitedQueueDropsTheOldestItems()
        {
            // Past three items, each enqueue drops the oldest, so of 1 to 5 only the last three
            // stay.
            var queue = new LimitedQueue<int>(3);
            foreach (var i in Enumerable.Range(1, 5))
                queue.Enqueue(i);

            Assert.Equal(new[] { 3, 4, 5 }, queue);
        }

        [Fact]
        public void KeyedCollectionFindsItemsByTheirKey()
        {
            var items = new KeyedCollection<string>(s => s.Length) { "a", "bcd" };

            // Items are keyed by length; the cast to object makes the lookup use the key 3, the
            // length of "bcd".
            Assert.Equal("bcd", items[(object)3]);
            Assert.Throws<ArgumentNullException>(() => new KeyedCollection<string>(null));
        }

        [Fact]
        public void PairsWithANullMemberServeAsKeys()
        {
            // A pair with a null member still hashes and compares, and member order counts: (null,
            // x) and (x, null) are different keys.
            var counts = new Dictionary<ValuePair<string, string>, int> { { new ValuePair<string, string>("EURUSD", null), 1 } };
            var seen = new HashSet<ValuePair<string, string>> { new ValuePair<string, string>(null, "EURUSD") };

            Assert.Equal(1, counts[new ValuePair<string, string>("EURUSD", null)]);
            Assert.Contains(new ValuePair<string, string>(null, "EURUSD"), seen);
            Assert.DoesNotContain(new ValuePair<string, string>("EURUSD", null), seen);
        }
    }

    public class ExtensionTests
    {
        [Flags]
        enum Access { None = 0, Read = 1, Write = 2, Delete = 4 }

        [Fact]
        public void DictionaryHelpersAddOnlyWhatIsMissing()
        {
            var d = new Dictionary<string, List<int>>();
            var calls = 0;

            // GetOrAdd runs its factory only for a missing key, so calls ends at 1; the overload
            // without a factory makes a new list. AddOrModify changes an existing value, but for a
            // missing key it stores the factory's value without running the modifier, so "c" holds
            // only 4.
            d.GetOrAdd("a", () => { calls++; return new List<int> { 1 }; });
            d.GetOrAdd("a", () => { calls++; return null; });
            d.GetOrAdd("b").Add(2);
            d.AddOrModify("b", () => null, list => list.Add(3));
            d.AddOrModify("c", () => new List<int> { 4 }, list => list.Add(5));

            Assert.Equal(1, calls);
            Assert.Equal(new[] { 1 }, d["a"]);
            Assert.Equal(new[] { 2, 3 }, d["b"]);
            Assert.Equal(new[] { 4 }, d["c"]);
            Assert.Null(d.GetOrDefault("d"));
        }

        [Fact]
        public void FlagHelpersSetAndTestBits()
        {
            // Read plus Delete, then Write set and Read cleared, gives Write | Delete. IsFlagSet
            // holds when any given bit is set, so None never matches. IsFalgsSet needs every
            // listed flag.
            var access = Access.Read.SetFlag(Access.Delete).ToFlag(Access.Write, true).ClearFlag(Access.Read);

            Assert.Equal(Access.Write | Access.Delete, access);
            Assert.True(access.IsFlagSet(Access.Read | Access.Write));
            Assert.False(access.IsFlagSet(Access.None));
            Assert.True(access.IsFalgsSet(Access.Write, Access.Delete));
            Assert.False(access.IsFalgsSet(Access.Write, Access.Read));
        }

        [Fact]
        public void ComparerPicksTheSmallerOrLargerAndTheSecondOnATie()
        {
            // Min and Max order strings by length and return the second argument on a tie.
            var byLength = new GenericComparer<string>((x, y) => x.Length.CompareTo(y.Length));

            Assert.Equal("ab", byLength.Min("abc", "ab"));
            Assert.Equal("abc", byLength.Max("abc", "ab"));
            Assert.Equal("cd", byLength.Min("ab", "cd"));
            Assert.Equal("cd", byLength.Max("ab", "cd"));
        }
    }
}
