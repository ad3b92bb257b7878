/*
 * Wraps a 32-bit CRC computed over a byte array with SharpZipLib's Crc32, adding hexadecimal text
 * conversion and value equality. The default value holds 0. TickHistory returns that default when
 * a period has no files.
 */
using ICSharpCode.SharpZipLib.Checksum;
using System;
using System.Globalization;
using ZalraVo.BusinessObjects;
namespace ZalraVo.Server.QuoteHistory
{
  [Serializable]
  public struct Crc32Hash : IEquatable<Crc32Hash>
  {
    /// <summary>
    /// Invariant culture keeps Parse and ToString independent of the server locale.
    /// </summary>
    private static readonly IFormatProvider FormatProvider = CultureInfo.InvariantCulture;
    private readonly uint crc;
    public Crc32Hash(uint hash)
    {
      this.crc = hash;
    }
    public static explicit operator uint(Crc32Hash hash)
    {
      return hash.crc;
    }
    public static explicit operator Crc32Hash(uint hash)
    {
      return new Crc32Hash(hash);
    }
    public static Crc32Hash Compute(byte[] buffer)
    {
      if (buffer == null)
        throw new ArgumentNullException("buffer");
      Crc32 crc32 = new Crc32();
      crc32.Update(buffer);
      // Crc32.Value is a long, and the cast keeps its low 32 bits, which hold the checksum.
      return new Crc32Hash((uint) crc32.Value);
    }
    public static Crc32Hash Parse(string source)
    {
      // Expects bare hexadecimal digits without a 0x prefix, which is the form ToString writes, so
      // the two round-trip.
      return new Crc32Hash(uint.Parse(source, NumberStyles.AllowHexSpecifier, Crc32Hash.FormatProvider));
    }
    public static Crc32Hash Parse(long source)
    {
      // Convert.ToUInt32 throws OverflowException for negative values or values above
      // uint.MaxValue.
      return new Crc32Hash(Convert.ToUInt32(source));
    }
    public override string ToString()
    {
      // X8 always writes eight upper-case hexadecimal digits, padding with leading zeros.
      return this.crc.ToString("X8", Crc32Hash.FormatProvider);
    }
    public int BitCount
    {
      get
      {
        return 32;
      }
    }
    public override bool Equals(object obj)
    {
      if (object.ReferenceEquals(null, obj) || obj.GetType() != typeof (Crc32Hash))
        return false;
      return this.Equals((Crc32Hash) obj);
    }
    public bool Equals(Crc32Hash other)
    {
      // Casting both values to int compares the same 32 bits, so the result matches a uint
      // comparison.
      return (int) other.crc == (int) this.crc;
    }
    public override int GetHashCode()
    {
      return this.crc.GetHashCode();
    }
    public static bool operator ==(Crc32Hash left, Crc32Hash right)
    {
      return left.Equals(right);
    }
    public static bool operator !=(Crc32Hash left, Crc32Hash right)
    {
      return !left.Equals(right);
    }
  }
}
