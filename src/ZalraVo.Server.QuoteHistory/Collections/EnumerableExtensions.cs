/*
 * Lazy sequence helpers for streamed data: tagging items with their position, rolling sorted
 * HistoryBar items up into a coarser periodicity, taking items while a predicted successor stays
 * acceptable, merging or zipping two key-sorted sequences, and grouping runs of equal keys. The
 * two-input methods walk both enumerators in step through TryReadNext, always emitting the side
 * with the smaller key, so they assume both inputs are sorted ascending under the comparer used.
 * Every public method is an iterator, so no work or argument check happens until enumeration
 * starts.
 */
using System;
using System.Collections.Generic;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;
using ZalraVo.Common.Collections;

namespace ZalraVo.Server.QuoteHistory.Collections
{
	public static class EnumerableExtensions
	{
		#region Public methods

		/// <summary>
		/// Holds one item back so it can tell whether another follows. For [a, b, c] it yields
		/// a/First, b/Middle, c/Last, and an empty source yields nothing.
		/// </summary>
		public static IEnumerable<KeyValuePair<T, PositionKind>> WithPosition<T>(this IEnumerable<T> source)
		{
			using (IEnumerator<T> enumerator = source.GetEnumerator())
			{
				if (!enumerator.MoveNext())
					yield break;

				T current = enumerator.Current;
				PositionKind kind = PositionKind.First;
				while (enumerator.MoveNext())
				{
					yield return new KeyValuePair<T, PositionKind>(current, kind);
					current = enumerator.Current;
					kind = PositionKind.Middle;
				}

				// If kind is still First, the loop never ran, so the only item gets First, Middle
				// and Last combined.
				kind = (kind == PositionKind.First)
					? PositionKind.First | PositionKind.Middle | PositionKind.Last
					: PositionKind.Last;

				yield return new KeyValuePair<T, PositionKind>(current, kind);
			}
		}

		/// <summary>
		/// Each derived bar starts at the period start of its first source bar and takes Open from
		/// the first bar, Close from the last, the highest Hi, the lowest Low and the summed
		/// Volume. If GetPeriodStartTime maps 10:15 and 10:45 to 10:00, both merge into one bar; a
		/// bar mapped to 11:00 closes it.
		/// </summary>
		public static IEnumerable<HistoryBar> Deduce(
			this IEnumerable<HistoryBar> sourceBars,
			Periodicity derivedPeriodicity)
		{
			using (IEnumerator<HistoryBar> enumerator = sourceBars.GetEnumerator())
			{
				if (!enumerator.MoveNext())
					yield break;

				HistoryBar sourceBar = enumerator.Current;
				var currentDerivedBar = new HistoryBar
				{
					Time = derivedPeriodicity.GetPeriodStartTime(sourceBar.Time),
					Open = sourceBar.Open,
					Close = sourceBar.Close,
					Hi = sourceBar.Hi,
					Low = sourceBar.Low,
					Volume = sourceBar.Volume
				};

				while (enumerator.MoveNext())
				{
					HistoryBar next = enumerator.Current;
					// Equal times are allowed. On a decrease, the exception is thrown
					// mid-enumeration, after earlier derived bars were already yielded.
					if (sourceBar.Time > next.Time)
						throw new ArgumentException(String.Format("Invalid bars order: {0} follows {1}.", next.Time, sourceBar.Time), "sourceBars");

					sourceBar = next;

					DateTime nextPeriodStartTime = derivedPeriodicity.GetPeriodStartTime(sourceBar.Time);
					// Only a later period start closes the current bar; an equal start merges into
					// it.
					if (nextPeriodStartTime > currentDerivedBar.Time)
					{
						yield return currentDerivedBar;
						currentDerivedBar = new HistoryBar
						{
							Time = nextPeriodStartTime,
							Open = sourceBar.Open,
							Close = sourceBar.Close,
							Hi = sourceBar.Hi,
							Low = sourceBar.Low,
							Volume = sourceBar.Volume
						};
						// The new bar already holds this source bar's values, so merging it again
						// would double its volume.
						continue;
					}

					if (currentDerivedBar.Hi < sourceBar.Hi)
						currentDerivedBar.Hi = sourceBar.Hi;
					if (currentDerivedBar.Low > sourceBar.Low)
						currentDerivedBar.Low = sourceBar.Low;

					currentDerivedBar.Close = sourceBar.Close;
					currentDerivedBar.Volume += sourceBar.Volume;
				}

				// The last, still-open bar is emitted once the source ends.
				yield return currentDerivedBar;
			}
		}

		/// <summary>
		/// The first item is always yielded. After each item, nextValueGenerator predicts its
		/// successor, and enumeration stops if the predicate rejects that prediction. Otherwise the
		/// next real item is kept if it equals the prediction or passes the predicate. With source
		/// 1,2,3,10, predicate x&lt;5 and generator x+1, it yields 1,2,3 and then stops at 10.
		/// </summary>
		public static IEnumerable<T> TakeWhileWithLookAhead<T>(
			this IEnumerable<T> source,
			Predicate<T> predicate,
			Func<T, T> nextValueGenerator)
		{
			var comparer = EqualityComparer<T>.Default;

			using (IEnumerator<T> enumerator = source.GetEnumerator())
			{
				T previous = default(T);
				bool hasPrevious = false;
				
				while (enumerator.MoveNext())
				{
					T current = enumerator.Current;

					if (hasPrevious && !comparer.Equals(current, previous) && !predicate(current))
						yield break;

					yield return current;

					previous = nextValueGenerator(current);
					hasPrevious = true;

					if (!predicate(previous))
						yield break;
				}
			}
		}

		/// <summary>
		/// Read-only holder for a key and a pair of values.
		/// </summary>
		public struct MergeResult<TKey, TValue>
		{
			private readonly TKey key;
			private readonly TValue first;
			private readonly TValue second;

			public MergeResult(TKey key, TValue first, TValue second)
			{
				this.key = key;
				this.first = first;
				this.second = second;
			}

			public TKey Key { get { return key; } }
			public TValue Second { get { return second; } }
			public TValue First { get { return first; } }
		}

		/// <summary>
		/// On matching keys exactly one item is emitted: the target's if
		/// targetShouldOverwriteSource, else the source's. Source keys [1,3] and target keys [3,4]
		/// with overwrite give s1, t3, t4.
		/// </summary>
		public static IEnumerable<TSource> MergeByKeyOrder<TSource, TKey>(
			this IEnumerable<TSource> sortedSource,
			IEnumerable<TSource> sortedTarget,
			bool targetShouldOverwriteSource,
			Func<TSource, TKey> keySelector)
		{
			var results = sortedSource.FullOuterZip(
				sortedTarget,
				keySelector,
				keySelector,
				(x, hasX, y, hasY) => new ValuePair<KeyValuePair<bool, TSource>, KeyValuePair<bool, TSource>>(new KeyValuePair<bool, TSource>(hasX, x), new KeyValuePair<bool, TSource>(hasY, y)));

			foreach (var pair in results)
			{
				// Here each KeyValuePair's Key is the presence flag passed by FullOuterZip, not an
				// item key.
				if (pair.First.Key && pair.Second.Key)
					yield return targetShouldOverwriteSource ? pair.Second.Value : pair.First.Value;
				else if (pair.First.Key)
					yield return pair.First.Value;
				else
					yield return pair.Second.Value;
			}
		}

		/// <summary>
		/// On equal keys, UseSource and UseTarget advance only the losing side, so every matching
		/// item on that side is dropped. Source [1,3] and target [3,3,5] with UseSource give s1,
		/// s3, t5. The UseBoth options emit one side and keep the other for the next comparison, so
		/// source [3,3] and target [3] with UseBothSourceFirst give s3, s3, t3.
		/// </summary>
		public static IEnumerable<TSource> MergeByKeyOrder<TSource, TKey>(
			this IEnumerable<TSource> source,
			IEnumerable<TSource> target,
			Func<TSource, TKey> keySelector,
			MergeOption mergeOption)
		{
			Comparer<TKey> comparer = Comparer<TKey>.Default;

			using (IEnumerator<TSource> sourceEnumerator = source.GetEnumerator())
			using (IEnumerator<TSource> targetEnumerator = target.GetEnumerator())
			{
				TSource sourceItem;
				TKey sourceKey;
				bool canReadSource = TryReadNext(sourceEnumerator, keySelector, out sourceItem, out sourceKey);

				TSource targetItem;
				TKey targetKey;
				bool canReadTarget = TryReadNext(targetEnumerator, keySelector, out targetItem, out targetKey);

				while (canReadSource && canReadTarget)
				{
					int compareResult = comparer.Compare(sourceKey, targetKey);
					if (compareResult < 0)
					{
						yield return sourceItem;
						canReadSource = TryReadNext(sourceEnumerator, keySelector, out sourceItem, out sourceKey);
						continue;
					}
					
					if (compareResult > 0)
					{
						yield return targetItem;
						canReadTarget = TryReadNext(targetEnumerator, keySelector, out targetItem, out targetKey);
						continue;
					}

					// sourceKey == targetKey

					switch (mergeOption)
					{
						// The source item is kept, and it is yielded later once its key is smaller
						// or the tail loop reaches it.
						case MergeOption.UseSource:
							canReadTarget = TryReadNext(targetEnumerator, keySelector, out targetItem, out targetKey);
							break;

						case MergeOption.UseTarget:
							canReadSource = TryReadNext(sourceEnumerator, keySelector, out sourceItem, out sourceKey);
							break;

						case MergeOption.UseBothSourceFirst:
							yield return sourceItem;
							canReadSource = TryReadNext(sourceEnumerator, keySelector, out sourceItem, out sourceKey);
							break;

						case MergeOption.UseBothTargetFirst:
							yield return targetItem;
							canReadTarget = TryReadNext(targetEnumerator, keySelector, out targetItem, out targetKey);
							break;

						default:
							// An unknown option only throws when keys first tie, not when the
							// method is called.
							throw new ArgumentOutOfRangeException("mergeOption");
					}
				}

				// At most one side still has items here. A do-while is used because the current
				// item was already read.
				if (canReadSource)
				{
					do
					{
						yield return sourceItem;
					} while (TryReadNext(sourceEnumerator, keySelector, out sourceItem, out sourceKey));
				}

				if (canReadTarget)
				{
					do
					{
						yield return targetItem;
					} while (TryReadNext(targetEnumerator, keySelector, out targetItem, out targetKey));
				}
			}
		}

		/// <summary>
		/// On matching keys, both items are emitted, source first. Since FullOuterZip pairs one
		/// item per side, source [2,2] and target [2] give s2, t2, s2.
		/// </summary>
		public static IEnumerable<TSource> MergeByKeyOrder<TSource, TKey>(
			this IEnumerable<TSource> sortedSource,
			IEnumerable<TSource> sortedTarget,
			Func<TSource, TKey> keySelector)
		{
			var results = sortedSource.FullOuterZip(
				sortedTarget,
				keySelector,
				keySelector,
				(x, hasX, y, hasY) => new ValuePair<KeyValuePair<bool, TSource>, KeyValuePair<bool, TSource>>(new KeyValuePair<bool, TSource>(hasX, x), new KeyValuePair<bool, TSource>(hasY, y)));

			foreach (var pair in results)
			{
				if (pair.First.Key && pair.Second.Key)
				{
					yield return pair.First.Value;
					yield return pair.Second.Value;
				}
				else if (pair.First.Key)
					yield return pair.First.Value;
				else
					yield return pair.Second.Value;
			}
		}

		/// <summary>
		/// Uses Comparer&lt;TKey&gt;.Default, which must match how both inputs are sorted.
		/// </summary>
		public static IEnumerable<TResult> FullOuterZip<TSource1, TSource2, TKey, TResult>(
			this IEnumerable<TSource1> source1,
			IEnumerable<TSource2> source2,
			Func<TSource1, TKey> keySelector1,
			Func<TSource2, TKey> keySelector2,
			Func<TSource1, bool, TSource2, bool, TResult> resultSelector)
		{
			return source1.FullOuterZip(source2, keySelector1, keySelector2, resultSelector, Comparer<TKey>.Default);
		}

		/// <summary>
		/// A missing side is passed to resultSelector as default with a false flag. Equal keys
		/// consume one item from each side, so duplicates pair up in order: keys [2,2] against [2]
		/// give (2,2) and then (2, missing).
		/// </summary>
		public static IEnumerable<TResult> FullOuterZip<TSource1, TSource2, TKey, TResult>(
			this IEnumerable<TSource1> source1,
			IEnumerable<TSource2> source2,
			Func<TSource1, TKey> keySelector1,
			Func<TSource2, TKey> keySelector2,
			Func<TSource1, bool, TSource2, bool, TResult> resultSelector,
			IComparer<TKey> comparer)
		{
			using (IEnumerator<TSource1> source1Enumerator = source1.GetEnumerator())
			using (IEnumerator<TSource2> source2Enumerator = source2.GetEnumerator())
			{
				TSource1 item1;
				TKey key1;
				bool canRead1 = TryReadNext(source1Enumerator, keySelector1, out item1, out key1);

				TSource2 item2;
				TKey key2;
				bool canRead2 = TryReadNext(source2Enumerator, keySelector2, out item2, out key2);

				while (canRead1 && canRead2)
				{
					int compareResult = comparer.Compare(key1, key2);
					if (compareResult < 0)
					{
						yield return resultSelector(item1, true, default(TSource2), false);
						canRead1 = TryReadNext(source1Enumerator, keySelector1, out item1, out key1);
						continue;
					}
					
					if (compareResult > 0)
					{
						yield return resultSelector(default(TSource1), false, item2, true);
						canRead2 = TryReadNext(source2Enumerator, keySelector2, out item2, out key2);
						continue;
					}

					//key1 == key2
					yield return resultSelector(item1, true, item2, true);
					canRead1 = TryReadNext(source1Enumerator, keySelector1, out item1, out key1);
					canRead2 = TryReadNext(source2Enumerator, keySelector2, out item2, out key2);
				}

				if (canRead1)
				{
					do
					{
						yield return resultSelector(item1, true, default(TSource2), false);
					} while (TryReadNext(source1Enumerator, keySelector1, out item1, out key1));
				}

				if (canRead2)
				{
					do
					{
						yield return resultSelector(default(TSource1), false, item2, true);
					} while (TryReadNext(source2Enumerator, keySelector2, out item2, out key2));
				}
			}
		}

		/// <summary>
		/// Only adjacent items with equal keys are grouped. Keys A,A,B,A give (A,[2 items]),
		/// (B,[1]), (A,[1]), and an empty source yields nothing.
		/// </summary>
		public static IEnumerable<KeyValuePair<TKey, IList<TSource>>> BufferUntilChanged<TSource, TKey>(
			this IEnumerable<TSource> source,
			Func<TSource, TKey> keySelector)
		{
			IList<TSource> buffer = null;
			TKey lastKey = default(TKey);
			var comparer = EqualityComparer<TKey>.Default;

			using (var enumerator = source.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					TSource item = enumerator.Current;
					TKey currentKey = keySelector(item);
					// The buffer is null only before the first item, so the default lastKey is
					// never compared.
					if (buffer == null)
					{
						buffer = new List<TSource> { item };
						lastKey = currentKey;
						continue;
					}
					
					if (!comparer.Equals(lastKey, currentKey))
					{
						yield return new KeyValuePair<TKey, IList<TSource>>(lastKey, buffer);
						// A new list is used for each group, so lists already handed out are not
						// changed afterwards.
						buffer = new List<TSource>();
						lastKey = currentKey;
					}

					buffer.Add(item);
				}
			}

			if (buffer != null)
				yield return new KeyValuePair<TKey, IList<TSource>>(lastKey, buffer);
		}

		#endregion

		#region Util methods

		/// <summary>
		/// keySelector runs only on real items. At the end of the sequence it outputs defaults and
		/// returns false.
		/// </summary>
		private static bool TryReadNext<TSource, TKey>(this IEnumerator<TSource> enumerator, Func<TSource, TKey> keySelector, out TSource value, out TKey key)
		{
			if (enumerator.MoveNext())
			{
				value = enumerator.Current;
				key = keySelector(value);
				return true;
			}
			else
			{
				value = default(TSource);
				key = default(TKey);
				return false;
			}
		}

		#endregion
	}
}
