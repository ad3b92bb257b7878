/*
 * Packs a nonnegative decimal with at most seven fractional digits into one 32-bit value. The low
 * 29 bits hold the integer mantissa and the top 3 bits hold the decimal scale. Construction reads
 * the raw decimal through an overlapping layout, and conversion back rebuilds a decimal from the
 * same two fields. A value with a scale above seven is rejected, or is rounded to fit when
 * precision loss is allowed. Equality and hashing use the packed bits, while ordering and text go
 * through decimal.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace ZalraVo.BusinessObjects
{
    [Serializable]
    public struct Price : IEquatable<Price>, IComparable<Price>
    {
        /// <summary>
        /// Overlays a decimal on its four 32-bit words. Exp is the flags word, with the scale in
        /// bits 16 to 23 and the sign in bit 31. Mid and Low together form the low 64 bits of the
        /// 96-bit integer.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct RawDecimal
        {
            [FieldOffset(0)]
            public decimal Decimal;

            [FieldOffset(0)]
            public uint Exp;

            [FieldOffset(4)]
            public readonly uint Hi;

            [FieldOffset(8)]
            public uint Low;

            [FieldOffset(12)]
            public readonly uint Mid;
        }


        private const int MantissBits = 29;
        private const uint MantissMask = 0x1FFFFFFF;

        private const uint ExpMask = 0xE0000000;
        private const int ExpBits = 3;

        /// <summary>
        /// Upper bound checked before rounding in the lossy path; any value above it overflows.
        /// </summary>
        private static readonly decimal MaxValueDecimal = new decimal(1316487167, -159493911, -1384584254, false, 20);
        /// <summary>
        /// All mantissa bits set with scale zero, so it converts to 536870911.
        /// </summary>
        public static readonly Price MaxValue = new Price(MantissMask);
        public static readonly Price MinValue = new Price(0);
        public static readonly int MaxFractionalDigits = 7;

        private readonly uint bitValue;

        public Price(decimal value)
            : this(value, false)
        {
        }

        public Price(decimal value, bool allowFractionalPrecisionLoss)
        {
            var rawDecimal = new RawDecimal { Decimal = value };
            // A flags word above int.MaxValue means the sign bit is set, so the value is negative.
            if (rawDecimal.Exp > int.MaxValue)
                throw new ArgumentOutOfRangeException("value", "Price should be nonnegative.");

            // A scale above seven does not fit the three scale bits. For example, 1.23456789 with
            // loss allowed rounds to 1.2345679, which is mantissa 12345679 at scale 7.
            if (rawDecimal.Exp > 7 << 16)
            {
                if (!allowFractionalPrecisionLoss || value > MaxValueDecimal)
                    ThrowOverflowException(value);

                rawDecimal.Decimal = Math.Round(value, MaxFractionalDigits, MidpointRounding.AwayFromZero);
                ulong mantiss = ((ulong)rawDecimal.Mid << 32) | rawDecimal.Low;
                int exp = (int)(rawDecimal.Exp >> 16);

                // The mantissa is still too wide. Each pass drops one digit, lowers the scale, and
                // rounds up on that digit if the result still fits. For example, 100.123456789
                // rounds to mantissa 1001234568; one pass gives 100123456 with dropped digit 8, so
                // the result is 100123457 at scale 6. Running out of scale overflows.
                if (mantiss > MantissMask)
                {
                    while (true)
                    {
                        --exp;
                        if (exp < 0)
                        {
                            ThrowOverflowException(value);
                        }

                        var lastDigit = mantiss % 10;
                        mantiss /= 10;

                        if (mantiss <= MantissMask)
                        {
                            if (lastDigit < 5)
                                break;

                            var updatedMantiss = mantiss + 1;

                            if (updatedMantiss <= MantissMask)
                            {
                                mantiss = updatedMantiss;
                                break;
                            }
                        }
                    }
                }

                // exp is at most 7 here, so shifting it by 29 fills only the top three bits.
                bitValue = (uint)(((ulong)exp << MantissBits) | mantiss);
            }
            else
            {
                // With a scale of seven or less the value is kept exactly, so the whole 96-bit
                // integer must fit in the 29 mantissa bits.
                if (rawDecimal.Hi != 0 ||
                    rawDecimal.Mid != 0 ||
                    rawDecimal.Low > MantissMask)
                    ThrowOverflowException(value);

                // Shifting the flags left by 13 moves scale bits 16 to 18 into bits 29 to 31.
                // There is no normalising, so 12.5m packs as mantissa 125 at scale 1, and 1.0m and
                // 1.00m pack differently.
                bitValue = (rawDecimal.Exp << 13) | rawDecimal.Low;
            }
        }

        private Price(uint value)
        {
            bitValue = value;
        }

        public static implicit operator decimal(Price price)
        {
            // Reverses the packing: the mantissa becomes the low word and the top three bits shift
            // back into the scale field. Hi, Mid and the sign stay zero.
            var rawDecimal = new RawDecimal { Low = price.bitValue & MantissMask, Exp = (price.bitValue & ExpMask) >> 13 };
            return rawDecimal.Decimal;  
        }

        public static explicit operator Price(decimal value)
        {
            return new Price(value);
        }

        public static bool operator ==(Price left, Price right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Price left, Price right)
        {
            return !left.Equals(right);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            if (obj.GetType() != typeof(Price))
                return false;

            return Equals((Price)obj);
        }

        /// <summary>
        /// Compares packed bits, so equal values at different scales, such as 1.0 and 1.00, are not
        /// Equal, while CompareTo returns 0 for them.
        /// </summary>
        public bool Equals(Price other)
        {
            return other.bitValue == bitValue;
        }

        public override int GetHashCode()
        {
            return bitValue.GetHashCode();
        }

        /// <summary>
        /// Orders by decimal value, because the packed bits would order by scale first.
        /// </summary>
        public int CompareTo(Price other)
        {
            return ((decimal)this).CompareTo(other);
        }

        public override string ToString()
        {
            return ((decimal)this).ToString(CultureInfo.InvariantCulture);
        }

        private static void ThrowOverflowException(decimal value)
        {
            throw new OverflowException("Value " + value.ToString(CultureInfo.InvariantCulture) + " is either too large or too small for a Price.");
        }
    }
}
