/*
 * Represents one storage period of quote history as a start time and a storage level. It covers
 * the half-open range from the start to one storage interval later. Only six storage levels are
 * accepted. The public constructor rejects a start time that Periodicity does not accept as a
 * period start, while Create snaps any time to its period start instead. Equality uses both start
 * and level, but comparison is only defined between periods of the same level. The struct converts
 * implicitly to TimePeriod, which Contains relies on.
 */
using System;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Time;
namespace ZalraVo.Server.QuoteHistory
{
  [Serializable]
  public struct ChunkPeriod : ITimePeriod, IEquatable<ChunkPeriod>, IComparable<ChunkPeriod>
  {
    /// <summary>
    /// Is a period start for storageLevel whenever the value is built through the public
    /// constructor or Create.
    /// </summary>
    private readonly DateTime start;
    private readonly TimeInterval storageLevel;
    public ChunkPeriod(DateTime startTime, TimeInterval storageLevel)
      : this(startTime, storageLevel, true)
    {
    }
    /// <summary>
    /// Only Create passes false here. Create has already checked the level and computed an aligned
    /// start itself, so the checks are skipped.
    /// </summary>
    private ChunkPeriod(DateTime startTime, TimeInterval storageLevel, bool validate)
    {
      if (validate)
      {
        ChunkPeriod.ValidateStorageInterval(storageLevel);
        // A one-unit Periodicity of the storage level decides whether startTime falls on a period
        // boundary.
        if (!new Periodicity(storageLevel, 1).ValidatePeriodStartTime(startTime))
          throw new ArgumentException("StartTime doesn't represent storage period.", "startTime");
      }
      this.start = startTime;
      this.storageLevel = storageLevel;
    }
    public TimeInterval StorageLevel
    {
      get
      {
        return this.storageLevel;
      }
    }
    /// <summary>
    /// The start is included and the end excluded, so consecutive periods touch without
    /// overlapping.
    /// </summary>
    public bool StartsAtIncluded
    {
      get
      {
        return true;
      }
    }
    public bool EndsAtIncluded
    {
      get
      {
        return false;
      }
    }
    public DateTime StartsAt
    {
      get
      {
        return this.start;
      }
    }
    /// <summary>
    /// Computed on each call as the start plus one storage interval, the same value NextPeriod uses
    /// as its start.
    /// </summary>
    public DateTime EndsAt
    {
      get
      {
        return this.start.Add(this.storageLevel, 1);
      }
    }
    public ChunkPeriod NextPeriod
    {
      get
      {
        // Both neighbours go through the validating public constructor rather than skipping
        // validation.
        return new ChunkPeriod(this.start.Add(this.storageLevel, 1), this.storageLevel);
      }
    }
    public ChunkPeriod PreviousPeriod
    {
      get
      {
        return new ChunkPeriod(this.start.Add(this.storageLevel, -1), this.storageLevel);
      }
    }
    public bool Contains(DateTime time)
    {
      // Converts to TimePeriod first, so the included-start and excluded-end flags apply to the
      // check.
      return ((TimePeriod) this).Contains(time);
    }
    public override bool Equals(object obj)
    {
      if (object.ReferenceEquals(null, obj) || obj.GetType() != typeof (ChunkPeriod))
        return false;
      return this.Equals((ChunkPeriod) obj);
    }
    public bool Equals(ChunkPeriod other)
    {
      if (other.start.Equals(this.start))
        return other.storageLevel == this.storageLevel;
      return false;
    }
    public override int GetHashCode()
    {
      return this.start.GetHashCode() * 397 ^ this.storageLevel.GetHashCode();
    }
    public int CompareTo(ChunkPeriod other)
    {
      // Mixing storage levels throws instead of ordering by start alone. This also makes the
      // ordering operators throw for such pairs.
      if (other.storageLevel != this.storageLevel)
        throw new ArgumentException("Chunk periods with different storage levels cannot be compared.", "other");
      return this.start.CompareTo(other.start);
    }
    public override string ToString()
    {
      return string.Format("({0} - {1})", this.start.ToString(this.storageLevel), this.start.Add(this.storageLevel, 1).ToString(this.storageLevel));
    }
    public static bool operator ==(ChunkPeriod left, ChunkPeriod right)
    {
      return left.Equals(right);
    }
    public static bool operator !=(ChunkPeriod left, ChunkPeriod right)
    {
      return !left.Equals(right);
    }
    public static bool operator <(ChunkPeriod left, ChunkPeriod right)
    {
      return left.CompareTo(right) < 0;
    }
    public static bool operator >(ChunkPeriod left, ChunkPeriod right)
    {
      return left.CompareTo(right) > 0;
    }
    public static bool operator <=(ChunkPeriod left, ChunkPeriod right)
    {
      return left.CompareTo(right) <= 0;
    }
    public static bool operator >=(ChunkPeriod left, ChunkPeriod right)
    {
      return left.CompareTo(right) >= 0;
    }
    public static implicit operator TimePeriod(ChunkPeriod value)
    {
      return new TimePeriod(value.StartsAt, value.EndsAt, value.StartsAtIncluded, value.EndsAtIncluded);
    }
    public static ChunkPeriod Min(TimeInterval storageInterval)
    {
      // The minimum time is moved up one storage interval before it is snapped to a period start.
      // The level itself is only validated by the constructor afterwards.
      DateTime minTime = DateTime.MinValue.Add(storageInterval, 1);
      DateTime time = ((Periodicity) storageInterval).GetPeriodStartTime(minTime);
      return new ChunkPeriod(time, storageInterval);
    }
    public static ChunkPeriod Max(TimeInterval historyPeriodicity)
    {
      // Mirrors Min by snapping one interval below DateTime.MaxValue. The returned start plus one
      // interval then stays within the DateTime range.
      DateTime maxTime = DateTime.MaxValue.Add(historyPeriodicity, -1);
      DateTime time = ((Periodicity) historyPeriodicity).GetPeriodStartTime(maxTime);
      return new ChunkPeriod(time, historyPeriodicity);
    }
    /// <summary>
    /// Accepts any time inside the wanted period. Unlike the public constructor, it never rejects
    /// an unaligned time.
    /// </summary>
    public static ChunkPeriod Create(DateTime anyPeriodTime, TimeInterval storageInterval)
    {
      ChunkPeriod.ValidateStorageInterval(storageInterval);
      DateTime periodStartTime = new Periodicity(storageInterval, 1).GetPeriodStartTime(anyPeriodTime);
      return new ChunkPeriod(periodStartTime, storageInterval, false);
    }
    private static void ValidateStorageInterval(TimeInterval storageInterval)
    {
      // Only these six levels can hold chunks; any other TimeInterval throws
      // ArgumentOutOfRangeException.
      switch (storageInterval)
      {
        case TimeInterval.Seconds1:
        case TimeInterval.Minutes1:
        case TimeInterval.Hours1:
        case TimeInterval.Hours8:
        case TimeInterval.Days1:
        case TimeInterval.Months1:
          return;
        default:
          throw new ArgumentOutOfRangeException("storageInterval");
      }
    }
  }
}
