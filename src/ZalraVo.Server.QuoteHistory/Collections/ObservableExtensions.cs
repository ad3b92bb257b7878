/*
 * Rx operators for streams that arrive already in order. They merge an ordered stream with an
 * ordered enumerable, delay or tag items by position, roll bars up into a coarser period, and cut
 * a stream into runs of equal keys. Each operator builds its subscription with Observable.Create,
 * so every subscriber gets its own state (a held-back item, an open buffer or window, or a target
 * enumerator) in closure locals that its OnNext and OnCompleted handlers share. Several operators
 * hold one item back and release it on the next notification, which is why their completion
 * handlers flush before calling OnCompleted.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;

namespace ZalraVo.Server.QuoteHistory.Collections
{
    public static class ObservableExtensions
    {
        /// <summary>
        /// Subscribes without an error handler, so by Rx's default an error from the source is
        /// rethrown where the source signals it instead of being passed to the observer's OnError;
        /// values and completion pass through unchanged.
        /// </summary>
        public static IObservable<T> RaiseOnError<T>(this IObservable<T> source)
        {
            return Observable.Create<T>(o => source.Subscribe(o.OnNext, o.OnCompleted));
        }

        /// <summary>
        /// Merges two streams sorted ascending by key (Comparer&lt;TKey&gt;.Default) into one
        /// ascending stream; source items are pushed, while target items are pulled only as far as
        /// needed to place each source item. Example with UseTarget: source keys 1, 3, 5 and target
        /// keys 2, 3 give 1, 2, target 3, 5.
        /// </summary>
        public static IObservable<TSource> MergeByKeyOrder<TSource, TKey>(
            this IObservable<TSource> source, IEnumerable<TSource> target, Func<TSource, TKey> keySelector, MergeOption mergeOption)
        {
            var comparer = Comparer<TKey>.Default;

            // Observable.Using opens a fresh target enumerator per subscription and disposes it
            // when that subscription ends.
            return Observable.Using(target.GetEnumerator, targetEnumerator => Observable.Create<TSource>(
                observer =>
                {
                    TSource targetItem;
                    TKey targetKey;
                    // The first target is read at subscribe time; targetItem, targetKey and
                    // canReadTarget then carry this lookahead across all source notifications.
                    var canReadTarget = TryReadNext(targetEnumerator, keySelector, out targetItem, out targetKey);

                    return source.Subscribe(
                        sourceItem =>
                        {
                            var sourceKey = keySelector(sourceItem);

                            while (canReadTarget)
                            {
                                var compare = comparer.Compare(sourceKey, targetKey);
                                // Target sorts first: emit it, advance, and compare the same
                                // source item with the next target.
                                if (compare > 0)
                                {
                                    observer.OnNext(targetItem);
                                }
                                else if (compare < 0)
                                {
                                    // Source sorts first: emit it and keep the current target for
                                    // later source items or for completion.
                                    observer.OnNext(sourceItem);
                                    return;
                                }
                                else if (compare == 0)
                                {
                                    // On equal keys, UseTarget drops the source and keeps the
                                    // target for later, so repeated source items with that key are
                                    // all dropped. UseSource drops the target and compares the
                                    // source with the next one. UseBothSourceFirst emits the
                                    // source and keeps the target. UseBothTargetFirst emits and
                                    // advances the target so the source follows.
                                    switch (mergeOption)
                                    {
                                        case MergeOption.UseTarget:
                                            return;
                                        case MergeOption.UseSource:
                                            break;
                                        case MergeOption.UseBothSourceFirst:
                                            observer.OnNext(sourceItem);
                                            return;
                                        case MergeOption.UseBothTargetFirst:
                                            observer.OnNext(targetItem);
                                            break;
                                        default:
                                            throw new ArgumentOutOfRangeException(nameof(mergeOption));
                                    }
                                }

                                canReadTarget = TryReadNext(targetEnumerator, keySelector, out targetItem, out targetKey);
                            }

                            // Target exhausted: every remaining source item passes straight
                            // through.
                            observer.OnNext(sourceItem);

                        }, observer.OnError, () =>
                        {
                            // Source completed: flush the target items it never reached, in order,
                            // before completing.
                            while (canReadTarget)
                            {
                                observer.OnNext(targetItem);
                                canReadTarget = TryReadNext(targetEnumerator, keySelector, out targetItem, out targetKey);
                            }

                            observer.OnCompleted();
                        });
                }));
        }

        /// <summary>
        /// Re-emits the source unchanged but one notification late: each item is released when the
        /// next arrives, and the last one on completion. For a, b, c, the item a goes out when b
        /// arrives, b when c arrives, and c at completion.
        /// </summary>
        public static IObservable<T> Shift<T>(this IObservable<T> source)
        {
            return Observable.Create<T>(observer =>
            {
                var previous = default(T);
                // A separate flag is needed because default(T) can be a real value, so previous
                // alone cannot mark that nothing is held.
                var previousInitialized = false;

                return source.Subscribe(x =>
                {
                    if (previousInitialized)
                        observer.OnNext(previous);
                    else
                        previousInitialized = true;

                    previous = x;

                }, observer.OnError, () =>
                {
                    if (previousInitialized)
                        observer.OnNext(previous);

                    observer.OnCompleted();
                });
            });
        }

        /// <summary>
        /// Tags each item with its place by holding it back until the next notification or
        /// completion shows whether it was last. For a, b, c the output is (a, First), (b, Middle),
        /// (c, Last); for two items it is (a, First), (b, Last); for one item it is (a,
        /// First|Middle|Last); an empty source only completes.
        /// </summary>
        public static IObservable<PositionNotification<T>> WithPosition<T>(this IObservable<T> source)
        {
            return Observable.Create<PositionNotification<T>>(observer =>
            {
                var value = default(T);
                var position = PositionKind.First;
                var empty = true;

                return source.Subscribe(x =>
                {
                    if (empty)
                    {
                        empty = false;
                        position = PositionKind.First;
                    }
                    else
                    {
                        observer.OnNext(new PositionNotification<T>(value, position));
                        position = PositionKind.Middle;
                    }

                    value = x;

                }, observer.OnError, () =>
                {
                    if (!empty)
                    {
                        // Position still First means exactly one item arrived, so it is first,
                        // middle and last at once.
                        position = position == PositionKind.First ? PositionKind.First | PositionKind.Middle | PositionKind.Last : PositionKind.Last;
                        observer.OnNext(new PositionNotification<T>(value, position));
                    }

                    observer.OnCompleted();
                });
            });
        }

        /// <summary>
        /// Rolls bars up into the derived period. Each bar's Time is snapped to its period start,
        /// and bars of one period merge: highest Hi, lowest Low, latest Close, summed Volume, other
        /// fields from the period's first bar. A period's bar is emitted when a bar from a later
        /// period arrives or the source completes. Bars from an earlier period than the one being
        /// built are dropped, so input must be in time order. Example, into hours: 10:00 (Hi 5, Low
        /// 3, Close 4, Volume 10) and 10:20 (Hi 6, Low 4, Close 5, Volume 7) give one 10:00 bar
        /// with Hi 6, Low 3, Close 5, Volume 17.
        /// </summary>
        public static IObservable<HistoryBar> Deduce(this IObservable<HistoryBar> source, Periodicity derivedPeriodicity)
        {
            return Observable.Create<HistoryBar>(observer =>
            {
                var derivedBar = default(HistoryBar);

                return source.Subscribe(bar =>
                {
                    // The snapped time is written onto the incoming bar before any test, so every
                    // comparison below works on period starts.
                    bar.Time = derivedPeriodicity.GetPeriodStartTime(bar.Time);

                    var defaultHistoryBar = default(HistoryBar);
                    if (derivedBar == defaultHistoryBar)//first bar
                    {
                        derivedBar = bar;
                        return;
                    }

                    if (bar.Time < derivedBar.Time)//ignore obsolete bars
                        return;

                    if (bar.Time > derivedBar.Time)//new time bar
                    {
                        observer.OnNext(derivedBar);
                        derivedBar = bar;
                        return;
                    }
                    else //same time bar
                    {
                        if (derivedBar.Hi < bar.Hi)
                            derivedBar.Hi = bar.Hi;

                        if (derivedBar.Low > bar.Low)
                            derivedBar.Low = bar.Low;

                        derivedBar.Close = bar.Close;
                        derivedBar.Volume += bar.Volume;
                    }
                }, observer.OnError, () =>
                {
                    var defaultHistoryBar = default(HistoryBar);
                    // Emits the still-open last period if any bar was received.
                    if (derivedBar != defaultHistoryBar)
                        observer.OnNext(derivedBar);

                    observer.OnCompleted();
                });
            });
        }

        /// <summary>
        /// Groups consecutive items with equal keys into lists and emits each run with its key when
        /// the key changes, plus the final run on completion. Runs are only contiguous, so keys A,
        /// A, B, A give (A, 2 items), (B, 1 item), (A, 1 item).
        /// </summary>
        public static IObservable<KeyValuePair<TKey, IList<TSource>>> BufferUntilChanged<TSource, TKey>(
            this IObservable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var comparer = EqualityComparer<TKey>.Default;

            return Observable.Create<KeyValuePair<TKey, IList<TSource>>>(o =>
            {
                var key = default(TKey);
                // Null until the first item arrives, which separates the first notification, and
                // completion on an empty source, from an open run.
                IList<TSource> buffer = null;

                return source.Subscribe(n =>
                    {
                        var currentKey = keySelector(n);
                        if (buffer == null)
                        {
                            buffer = new List<TSource> { n };
                            key = currentKey;
                        }
                        else
                        {
                            if (!comparer.Equals(key, currentKey))
                            {
                                o.OnNext(new KeyValuePair<TKey, IList<TSource>>(key, buffer));

                                // A new list is made rather than clearing the old one, because the
                                // list just emitted is now held by the subscriber.
                                buffer = new List<TSource>();
                                key = currentKey;
                            }

                            buffer.Add(n);
                        }
                    }, o.OnError,
                    () =>
                    {
                        if (buffer != null)
                            o.OnNext(new KeyValuePair<TKey, IList<TSource>>(key, buffer));

                        o.OnCompleted();
                    });
            });
        }

        /// <summary>
        /// Merges a sorted observable with a sorted enumerable under the given comparison, emitting
        /// in ascending order. For an equal pair only one item is emitted (the target if
        /// targetShouldOverwriteSource, else the source) and both are consumed, whereas
        /// MergeByKeyOrder's UseTarget keeps the target.
        /// </summary>
        public static IObservable<TSource> OrderedMerge<TSource>(this IObservable<TSource> sortedSource,
            IEnumerable<TSource> sortedTarget, bool targetShouldOverwriteSource, Comparison<TSource> comparison)
        {
            return Observable.Create<TSource>(observer =>
            {
                var targetEnumerator = sortedTarget.GetEnumerator();
                var canReadTarget = targetEnumerator.MoveNext();

                // The enumerator is opened per subscription and disposed together with the source
                // subscription.
                return new CompositeDisposable(targetEnumerator,
                    sortedSource.Subscribe(
                        source =>
                        {
                            // canReadTarget is a captured local passed by ref, so the helpers'
                            // updates persist from one notification to the next.
                            OnNext(observer, source, targetEnumerator, ref canReadTarget,
                                targetShouldOverwriteSource, comparison);
                        }, observer.OnError, () =>
                        {
                            OnCompleted(observer, targetEnumerator, ref canReadTarget);
                        }));
            });
        }

        /// <summary>
        /// Emits every target that sorts before source, then source itself or the chosen member of
        /// an equal pair; a target that sorts after source stays current for the next call.
        /// </summary>
        private static void OnNext<T>(IObserver<T> observer, T source, IEnumerator<T> targetEnumerator, 
            ref bool canReadTarget, bool targetShouldOverwriteSource, Comparison<T> comparison)
        {
            while (canReadTarget)
            {
                var target = targetEnumerator.Current;
                var compare = comparison(source, target);

                if (compare < 0)
                {
                    observer.OnNext(source);
                    return;
                }

                if (compare == 0)
                {
                    observer.OnNext(targetShouldOverwriteSource ? target : source);
                    canReadTarget = targetEnumerator.MoveNext();
                    return;
                }

                observer.OnNext(target);
                canReadTarget = targetEnumerator.MoveNext();
            }

            observer.OnNext(source);
        }

        /// <summary>
        /// Drains the unread target items after the source completes, then completes the observer.
        /// </summary>
        private static void OnCompleted<T>(IObserver<T> observer, IEnumerator<T> targetEnumerator, ref bool canReadTarget)
        {
            while (canReadTarget)
            {
                observer.OnNext(targetEnumerator.Current);
                canReadTarget = targetEnumerator.MoveNext();
            }

            observer.OnCompleted();
        }

        /// <summary>
        /// Advances the enumerator and returns the item with its key; at the end it returns false
        /// with default outputs, which callers must not use.
        /// </summary>
        private static bool TryReadNext<TSource, TKey>(this IEnumerator<TSource> enumerator, Func<TSource,TKey> keySelector, out TSource value, out TKey key)
        {
            if (enumerator.MoveNext())
            {
                value = enumerator.Current;
                key = keySelector(value);
                return true;
            }

            value = default(TSource);
            key = default(TKey);
            return false;
        }

        /// <summary>
        /// Cuts the source into consecutive windows of equal key, emitting each one as a grouped
        /// observable backed by a Subject before pushing its first item. A Subject delivers only to
        /// current subscribers, so a window must be subscribed inside the outer OnNext or its items
        /// are lost. Keys A, A, B give window A with two items, completed when B arrives, and
        /// window B, completed with the source.
        /// </summary>
        public static IObservable<IGroupedObservable<TKey, T>> Window<T, TKey>(
            this IObservable<T> source, Func<T, TKey> windowKeySelector)
        {
            var keyComparer = EqualityComparer<TKey>.Default;

            return Observable.Create<IGroupedObservable<TKey, T>>(o =>
            {
                TKey windowKey = default(TKey);
                Subject<T> currentWindow = null;

                return source.Subscribe(value =>
                {
                    var valueKey = windowKeySelector(value);

                    if (currentWindow == null)//the first row
                    {
                        currentWindow = new Subject<T>();
                        windowKey = valueKey;
                        o.OnNext(new GroupedObservable<TKey, T>(valueKey, currentWindow));
                    }
                    else if (!keyComparer.Equals(valueKey, windowKey))
                    {
                        currentWindow.OnCompleted();//finish existing window

                        currentWindow = new Subject<T>();
                        windowKey = valueKey;
                        o.OnNext(new GroupedObservable<TKey, T>(valueKey, currentWindow));//start new window
                    }

                    currentWindow.OnNext(value);

                }, e =>
                {
                    // An error reaches the open window first, then the outer observer.
                    if (currentWindow != null)
                        currentWindow.OnError(e);

                    o.OnError(e);

                }, () =>
                {
                    //complete last window
                    if (currentWindow != null)
                        currentWindow.OnCompleted();

                    o.OnCompleted();
                });
            });
        }
    }

    public struct PositionNotification<T>
    {
        private readonly T value;
        private readonly PositionKind position;

        public PositionNotification(T value, PositionKind position)
        {
            this.value = value;
            this.position = position;
        }

        public PositionKind Position { get { return this.position; } }

        public T Value { get { return this.value; } }
    }
}
