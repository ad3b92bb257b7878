/*
 * Identifies one stored chunk part as a ChunkPeriod plus a byte part number, so one period can be
 * split into at most 256 parts. Ids order first by period and then by part number. Equality and
 * hashing use both values.
 */
using System;
using ZalraVo.Common.Time;
namespace ZalraVo.Server.QuoteHistory
{
  [Serializable]
  public struct ChunkId : IComparable<ChunkId>, IEquatable<ChunkId>
  {
    /// <summary>
    /// Period the chunk belongs to. Its storage level takes part in equality and comparison.
    /// </summary>
    private readonly ChunkPeriod period;
    /// <summary>
    /// Index of the part within the period, starting at 0. Being a byte limits a period to 256
    /// parts.
    /// </summary>
    private readonly byte partNumber;
    /// <summary>
    /// Builds the period through the validating ChunkPeriod constructor. If time is not a period
    /// start for a supported storage level, ArgumentException or ArgumentOutOfRangeException is
    /// thrown.
    /// </summary>
    public ChunkId(DateTime time, TimeInterval storageLevel, byte partNumber)
      : this(new ChunkPeriod(time, storageLevel), partNumber)
    {
      this.partNumber = partNumber;
    }
    public ChunkId(ChunkPeriod period, byte partNumber)
    {
      this.period = period;
      this.partNumber = partNumber;
    }
    public ChunkPeriod Period
    {
      get
      {
        return this.period;
      }
    }
    public byte PartNumber
    {
      get
      {
        return this.partNumber;
      }
    }
    /// <summary>
    /// Periods are compared first, so every part of an earlier period sorts before any part of a
    /// later one. Comparing ids of different storage levels throws from ChunkPeriod.CompareTo.
    /// </summary>
    public int CompareTo(ChunkId other)
    {
      int result = this.period.CompareTo(other.period);
      if (result != 0)
        return result;
      return this.partNumber.CompareTo(other.partNumber);
    }
    public override bool Equals(object obj)
    {
      if (object.ReferenceEquals(null, obj) || obj.GetType() != typeof (ChunkId))
        return false;
      return this.Equals((ChunkId) obj);
    }
    public bool Equals(ChunkId other)
    {
      if (other.period.Equals(this.period))
        return other.partNumber == this.partNumber;
      return false;
    }
    public override int GetHashCode()
    {
      return this.period.GetHashCode() * 397 ^ this.partNumber.GetHashCode();
    }
    public override string ToString()
    {
      string text = this.period.ToString();
      // Part 0 prints as the bare period text, and other parts gain a suffix. For example, part 2
      // prints as the period text followed by "/2".
      if (this.partNumber == 0)
        return text;
      return text + "/" + this.partNumber;
    }
    /// <summary>
    /// The ordering operators inherit CompareTo's exception for ids of different storage levels.
    /// </summary>
    public static bool operator <(ChunkId left, ChunkId right)
    {
      return left.CompareTo(right) < 0;
    }
    public static bool operator >(ChunkId left, ChunkId right)
    {
      return left.CompareTo(right) > 0;
    }
    public static bool operator <=(ChunkId left, ChunkId right)
    {
      return left.CompareTo(right) <= 0;
    }
    public static bool operator >=(ChunkId left, ChunkId right)
    {
      return left.CompareTo(right) >= 0;
    }
    public static bool operator ==(ChunkId left, ChunkId right)
    {
      return left.Equals(right);
    }
    public static bool operator !=(ChunkId left, ChunkId right)
    {
      return !left.Equals(right);
    }
  }
}
