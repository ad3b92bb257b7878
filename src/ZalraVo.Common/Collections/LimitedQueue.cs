/*
 * Queue that holds at most Limit items, dropping the oldest before adding once full. Enqueue hides
 * the base method, so calls through a Queue<T> reference skip the limit.
 */
using System.Collections.Generic;

namespace ZalraVo.Common.Collections
{
    public class LimitedQueue<T> : Queue<T>
    {
        private int limit = -1;

        public int Limit
        {
            get { return limit; }
            set { limit = value; }
        }

        public LimitedQueue(int limit)
            : base(limit)
        {
            Limit = limit;
        }

        public void Enqueue(T item)
        {
            if (Count >= Limit)
                Dequeue();
            base.Enqueue(item);
        }
    }
}
