/*
 * A time span between two instants whose ends may each be included or excluded, with a membership
 * test.
 */
using System;


namespace ZalraVo.Common.Time
{
    public interface ITimePeriod
    {
        bool StartsAtIncluded { get; }

        bool EndsAtIncluded { get; }

        DateTime StartsAt { get; }

        DateTime EndsAt { get; }

        bool Contains(DateTime time);
    }
}
