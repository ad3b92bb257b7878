/*
 * Pairs a fixed key with an existing observable so it can serve as a grouped observable.
 * Subscriptions pass straight through to the wrapped sequence, and the key never changes.
 */
using System;
using System.Reactive.Linq;

namespace ZalraVo.Server.QuoteHistory.Collections
{
    public class GroupedObservable<TKey, TElement> : IGroupedObservable<TKey, TElement>
    {
        readonly TKey key;
        readonly IObservable<TElement> observable;

        public GroupedObservable(TKey key, IObservable<TElement> observable)
        {
            this.key = key;
            this.observable = observable;
        }

        public IDisposable Subscribe(IObserver<TElement> observer)
        {
            return observable.Subscribe(observer);
        }

        public TKey Key { get { return key; } }
    }
}
