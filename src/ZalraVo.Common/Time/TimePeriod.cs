/*
 * Stores a fixed period and answers whether a time lies in it, testing each bound strictly or
 * inclusively by its own flag.
 */
using System;

namespace ZalraVo.Common.Time
{
    /// <summary>
    /// A period between two times; each bound belongs to it only when its flag says so.
    /// </summary>
    [Serializable]
    public struct TimePeriod : ITimePeriod
    {
        private readonly DateTime startsAt;
        private readonly DateTime endsAt;
        private readonly bool startsAtIncluded;
        private readonly bool endsAtIncluded;

        /// <summary>
        /// Bounds are kept as given, without ordering; if endsAt precedes startsAt, or both are
        /// equal and either flag is false, Contains is false for every time.
        /// </summary>
        public TimePeriod(DateTime startsAt, DateTime endsAt, bool startsAtIncluded, bool endsAtIncluded)
        {
            this.startsAt = startsAt;
            this.endsAt = endsAt;
            this.startsAtIncluded = startsAtIncluded;
            this.endsAtIncluded = endsAtIncluded;
        }

        public bool StartsAtIncluded { get { return startsAtIncluded; } }

        public bool EndsAtIncluded { get { return endsAtIncluded; } }

        public DateTime StartsAt { get { return startsAt; } }

        public DateTime EndsAt { get { return endsAt; } }

        public bool Contains(DateTime time)
        {
            var afterStart = startsAtIncluded ? time >= startsAt : time > startsAt;
            // For example, a period ending at 12:00 with EndsAtIncluded false rejects 12:00 itself
            // but accepts 11:59:59.
            var beforeEnd = endsAtIncluded ? time <= endsAt : time < endsAt;
            return afterStart && beforeEnd;
        }
    }
}
