/*
 * Keeps at most a fixed number of distinct decimal values, ordered by most recent addition, and
 * evicts the oldest when full. VolumesUpdated is raised after each change unless the caller
 * suppresses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelveRel.OneClickTrading.NET.ChartModel {
    public class LimitedUniqueValueQueue {
        internal event Action VolumesUpdated;

        readonly int _size;

        List<decimal> _lst;
        public LimitedUniqueValueQueue(int size) {
            _size = size;
            _lst = new List<decimal>();
        }

        /// <summary>
        /// Re-adding an existing value moves it to the end without eviction. A new value evicts the
        /// oldest only when the list is full. For example, with size 3 and [1,2,3], Add(2) gives
        /// [1,3,2], then Add(4) gives [3,2,4].
        /// </summary>
        public void Add(decimal val, bool isSendEvent = true) {
            if (_lst.Contains(val)) {
                _lst.Remove(val);
            } else {
                if (_lst.Count > _size - 1) {
                    _lst.RemoveAt(0);
                }
            }

            _lst.Add(val);
            if (VolumesUpdated != null) {
                if (isSendEvent) {
                    VolumesUpdated();
                }
            }
        }

        /// <summary>
        /// Sorts a copy ascending, leaving the recency order of the list unchanged.
        /// </summary>
        public decimal[] ToSortedArray() {
            var arr = _lst.ToArray();
            Array.Sort(arr);
            return arr;
        }

        /// <summary>
        /// Adds each value silently and raises the event once at the end. A null array changes
        /// nothing and raises no event.
        /// </summary>
        public void InitFromArray(decimal[] ar) {
            if (ar != null) {
                foreach (var temp in ar) {
                    Add(temp, false);
                }

                if (VolumesUpdated != null) {
                    VolumesUpdated();
                }
            }
        }

        /// <summary>
        /// Returns 0 when the list is empty.
        /// </summary>
        public decimal GetTheLowest() {
            return _lst.Count > 0
                ? _lst.Min()
                : 0;
        }
    }
}
