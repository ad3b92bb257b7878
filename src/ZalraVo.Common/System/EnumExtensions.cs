/*
 * Bit-flag helpers for enums that widen both values to Int64 with the invariant culture and
 * combine them with bitwise operators.
 */
namespace System
{
    using System.Globalization;

    public static class EnumExtensions
    {
        /// <summary>
        /// True if any bit of flag is set in the value, so a zero flag always gives false. Example:
        /// value 5 and flag 6 give 5 &amp; 6 = 4, which is true.
        /// </summary>
        public static bool IsFlagSet<T>(this T enumVal, T flag)
            where T : struct, IConvertible
        {
            var enumLong = enumVal.ToInt64(CultureInfo.InvariantCulture);
            var flagLong = flag.ToInt64(CultureInfo.InvariantCulture);
            return (enumLong & flagLong) != 0;
        }

        /// <summary>
        /// Every flag must share at least one bit with the value; an empty list gives true and any
        /// zero flag gives false.
        /// </summary>
        public static bool IsFalgsSet<T>(this T enumVal, params T[] flags)
            where T : struct, IConvertible
        {
            var enumLong = enumVal.ToInt64(CultureInfo.InvariantCulture);
            for (int i = 0; i < flags.Length; i++)
            {
                var flagLong = flags[i].ToInt64(CultureInfo.InvariantCulture);
                if ((enumLong & flagLong) == 0)
                    return false;
            }
            return true;
        }

        public static T SetFlag<T>(this T enumVal, T flag)
            where T : struct, IConvertible
        {
            var enumLong = enumVal.ToInt64(CultureInfo.InvariantCulture);
            var flagLong = flag.ToInt64(CultureInfo.InvariantCulture);
            // Enum.ToObject turns the combined bits back into T. Example: 5 with flag 2 gives 7.
            return (T)Enum.ToObject(typeof(T), enumLong | flagLong);
        }

        public static T ClearFlag<T>(this T enumVal, T flag)
            where T : struct, IConvertible
        {
            var enumLong = enumVal.ToInt64(CultureInfo.InvariantCulture);
            var flagLong = flag.ToInt64(CultureInfo.InvariantCulture);
            // Example: clearing 4 from 5 gives 5 & ~4 = 1, and bits outside flag stay as they
            // were.
            return (T)Enum.ToObject(typeof(T), enumLong & ~flagLong);
        }

        public static T ToFlag<T>(this T enumVal, T flag, bool flagBool)
            where T : struct, IConvertible
        {
            if (flagBool)
                return enumVal.SetFlag(flag);
            else
                return enumVal.ClearFlag(flag);
        }
    }
}
