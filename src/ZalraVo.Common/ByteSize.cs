/*
 * Converts counts of kilobytes, megabytes or gigabytes into bytes as 32-bit ints by multiplying by
 * powers of 1024; for example, Kb(4) gives 4096.
 */
namespace ZalraVo.Common
{
    public static class ByteSize
    {
        public static int Kb(int size)
        {
            return size * 1024;
        }

        public static int Mb(int size)
        {
            return size * 1024 * 1024;
        }

        public static int Gb(int size)
        {
            return size * 1024 * 1024 * 1024;
        }
    }
}
