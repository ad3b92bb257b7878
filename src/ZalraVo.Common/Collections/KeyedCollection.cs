/*
 * Lets the framework's KeyedCollection be used without subclassing: each item's key comes from a
 * delegate given at construction, which must not be null, and keys are typed as object.
 */
using System;

namespace ZalraVo.Common.Collections
{
    public class KeyedCollection<TItem> : System.Collections.ObjectModel.KeyedCollection<object, TItem>
    {
        private Func<TItem, object> keyFunc;

        public KeyedCollection(Func<TItem, object> keyFunc)
        {
            if (keyFunc == null) throw new ArgumentNullException("keyFunc");
            this.keyFunc = keyFunc;
        }

        protected override object GetKeyForItem(TItem item)
        {
            return keyFunc(item);
        }
    }
}
