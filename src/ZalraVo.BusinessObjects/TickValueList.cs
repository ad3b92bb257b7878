/*
 * Stores ticks compactly in two lists: one Value per tick, holding its FeedTickId, bid count and
 * start offset, and one flat list holding every tick's level-2 entries back to back in tick order.
 * A tick's slice runs from its own offset to the next tick's offset, or to the end of the flat
 * list for the last tick. Readers rebuild TickValue objects on demand, and each mid-list insert,
 * removal or resize shifts later offsets through UpdateOffsets.
 */
using System;
using System.Collections.Generic;

namespace ZalraVo.BusinessObjects
{
    // IList<TickValue> implemented using 2 lists: values & level2Values 
    [Serializable]
    public class TickValueList : IList<TickValue>
    {
        /// <summary>
        /// Invariant: values[i].Level2Offset equals the total level-2 length of ticks 0 through
        /// i-1, so offsets never decrease along the list.
        /// </summary>
        private readonly List<Value> values;
        private readonly List<Level2Value> level2Values;

        public TickValueList()
        {
            this.values = new List<Value>();
            this.level2Values = new List<Level2Value>();
        }

        public TickValueList(int capacity)
        {
            this.values = new List<Value>(capacity);
            this.level2Values = new List<Level2Value>(capacity * 2);
        }

        public TickValueList(IEnumerable<TickValue> list)
            : this()
        {
            this.AddRange(list);
        }

        /// <summary>
        /// Value is a struct, so values[i] returns a copy, and changing a field takes a read, a
        /// modify and a write back. Level2BidCount is a byte.
        /// </summary>
        [Serializable]
        private struct Value
        {
            public FeedTickId Id;
            public int Level2Offset;
            public byte Level2BidCount;
        }

        #region Class TickValueList : IList<TickValue>

        public IEnumerator<TickValue> GetEnumerator()
        {
            return this.GetEnumerable().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Add(TickValue item)
        {
            Level2Collection level2 = item.Level2;
            // The offset is read before appending, so it points at this tick's first entry; e.g.
            // with 3 entries already stored, a tick with 2 bids and 1 ask gets offset 3.
            int offset = level2Values.Count;
            level2.AppendTo(level2Values);
            this.values.Add(new Value() { Id = item.Id, Level2Offset = offset, Level2BidCount = item.Level2.BidCount });
        }

        public void AddRange(System.Collections.Generic.IEnumerable<TickValue> items)
        {
            TickValueList otherTicks = items as TickValueList;
            if (otherTicks != null)
            {
                this.AddRange(otherTicks);
                return;
            }

            foreach (TickValue value in items)
                this.Add(value);
        }

        public void AddRange(TickValueList items)
        {
            if (items.Count < 1)
                return;

            // Copied Value entries hold offsets relative to the source, so UpdateOffsets adds the
            // old flat-list length to each of them, e.g. source offsets 0 and 4 become 5 and 9
            // when 5 entries were already stored. Because Value is a struct, the source list is
            // left unchanged.
            int level2Offset = this.level2Values.Count;
            this.level2Values.AddRange(items.level2Values);

            int valuesOffset = this.values.Count;
            this.values.AddRange(items.values);
            
            this.UpdateOffsets(valuesOffset, level2Offset);
        }

        public void Clear()
        {
            this.values.Clear();
            this.level2Values.Clear();
        }

        public bool Contains(TickValue item)
        {
            return this.IndexOf(item) >= 0;
        }

        public void CopyTo(TickValue[] array, int arrayIndex)
        {
            if (arrayIndex < 0)
                throw new ArgumentOutOfRangeException("arrayIndex");

            int count = this.Count;
            int availableLength = array.Length - arrayIndex;
            if (availableLength < count)
                throw new ArgumentException("Insufficient array length.", "array");

            if (count == 0)
                return;

            // The indexer and the enumerator pass level2Values itself, while the collections built
            // here all share one new copy of the flat list.
            List<Level2Value> level2Array = new List<Level2Value>(this.level2Values);

            for (int source = 0, destination = arrayIndex; source < this.values.Count; ++source, ++destination)
            {
                Level2Collection level2 = new Level2Collection(level2Array, this.values[source].Level2Offset, this.values[source].Level2BidCount, this.GetLevel2AskCount(source));
                array[destination] = new TickValue(this.values[source].Id, level2);
            }
        }
        
        /// <summary>
        /// The ask count is never stored: it is the slice length minus the bid count, e.g. offsets
        /// 0 and 3 with 2 bids give 1 ask.
        /// </summary>
        private byte GetLevel2AskCount(int index)
        {
            return (byte)(this.GetLevel2Count(index) - this.values[index].Level2BidCount);
        }

        private int GetLevel2Count(int index)
        {
            int nextIndex = index + 1;
            int nextLevel2Offset = nextIndex < this.Count ? this.values[nextIndex].Level2Offset : this.level2Values.Count;
            int level2Count = nextLevel2Offset - this.values[index].Level2Offset;
            return level2Count;
        }
        
        public bool Remove(TickValue item)
        {
            int index = this.IndexOf(item);
            
            if (index < 0)
                return false;

            this.RemoveAt(index);
            return true;
        }

        public int Count
        {
            get { return this.values.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public int IndexOf(TickValue item)
        {
            for (int i = 0, count = this.values.Count; i < count; ++i)
            {
                Value value = this.values[i];
                // A linear scan matches on Id first and then on level-2 contents; the first match
                // wins.
                if (!value.Id.Equals(item.Id))
                    continue;

                Level2Collection level2 = new Level2Collection(this.level2Values, this.values[i].Level2Offset, this.values[i].Level2BidCount, this.GetLevel2AskCount(i));
                if (level2.Equals(item.Level2))
                    return i;
            }

            return -1;
        }

        public void Insert(int index, TickValue item)
        {
            int valuesCount = this.values.Count;
            // Inserting at Count appends to the flat list; otherwise the new slice starts where
            // the displaced tick's slice began. E.g. with offsets 0 and 3, inserting a 2-entry
            // tick at index 1 puts it at 3, and UpdateOffsets(2, 2) moves the old tick to 5.
            int level2Offset = index < valuesCount ? this.values[index].Level2Offset : this.level2Values.Count;

            byte level2BidCount;
            int level2Count;

            level2BidCount = item.Level2.BidCount;
            level2Count = level2BidCount + item.Level2.AskCount;
            item.Level2.InsertTo(level2Offset, this.level2Values);
            
            this.values.Insert(index, new Value() { Id = item.Id, Level2Offset = level2Offset, Level2BidCount = level2BidCount });

            this.UpdateOffsets(index + 1, level2Count);
        }

        public void RemoveAt(int index)
        {
            Value value = this.values[index];

            // The length is read before the Value is removed, because GetLevel2Count needs the
            // next tick's offset. After removal the following tick sits at index, so shifting
            // starts there.
            int level2Count = this.GetLevel2Count(index);

            this.values.RemoveAt(index);
            this.level2Values.RemoveRange(value.Level2Offset, level2Count);
            this.UpdateOffsets(index, -level2Count);
        }

        public void RemoveRange(int index, int count)
        {
            int rangeEnd = index + count;
            int level2Offset = this.values[index].Level2Offset;
            // The span ends at the offset of the tick at rangeEnd, or at the end of the flat list.
            // E.g. with offsets 0, 3, 5 and 8 entries, RemoveRange(0, 2) drops 5 entries, and the
            // remaining tick's offset becomes 0.
            int nextLevel2Offset = rangeEnd < this.values.Count ? this.values[rangeEnd].Level2Offset : this.level2Values.Count;
            int level2Count = nextLevel2Offset - level2Offset;

            this.values.RemoveRange(index, count);
            this.level2Values.RemoveRange(level2Offset, level2Count);
            this.UpdateOffsets(index, -level2Count);
        }

        public TickValue this[int index]
        {
            get
            {
                return new TickValue(this.values[index].Id, new Level2Collection(this.level2Values, this.values[index].Level2Offset, this.values[index].Level2BidCount, this.GetLevel2AskCount(index)));
            }
            set
            {
                Level2Collection newLevel2Collection = value.Level2;
                int newLevel2Count = newLevel2Collection.BidCount + value.Level2.AskCount;
                int oldLevel2Count = this.GetLevel2Count(index);
                Value newValue = this.values[index];
                int level2Offset = newValue.Level2Offset;

                // Equal lengths are overwritten in place and no offsets move; otherwise the old
                // slice is removed, the new slice is inserted, and later ticks shift by the
                // difference, e.g. 3 entries replaced by 5 add 2 to each later offset.
                if (newLevel2Count == oldLevel2Count)
                {
                    value.Level2.ReplaceAt(level2Offset, this.level2Values);
                }
                else
                {
                    this.level2Values.RemoveRange(level2Offset, oldLevel2Count);
                    value.Level2.InsertTo(level2Offset, this.level2Values);
                    this.UpdateOffsets(index + 1, newLevel2Count - oldLevel2Count);
                }

                // The offset is kept; only Id and the bid count change, because the ask count
                // follows from the slice length.
                newValue.Id = value.Id;
                newValue.Level2BidCount = value.Level2.BidCount;
                this.values[index] = newValue;
            }
        }

        /// <summary>
        /// Adds correction to the offset of every tick from index to the end; a negative correction
        /// moves them down.
        /// </summary>
        private void UpdateOffsets(int index, int correction)
        {
            for (int i = this.values.Count, j = index; j < i; ++j)
            {
                Value value = this.values[j];
                value.Level2Offset += correction;
                this.values[j] = value;
            }
        }

        private IEnumerable<TickValue> GetEnumerable()
        {
            int count = this.values.Count;
            for (int i = 0; i < count; ++i)
            {
                Value value = this.values[i];
                Level2Collection level2 = new Level2Collection(this.level2Values, value.Level2Offset, value.Level2BidCount, this.GetLevel2AskCount(i));
                yield return new TickValue(value.Id, level2);
            }
        }

        #endregion
    }
}
