/*
 * Wraps a fixed string in a Func<string> for the lazy logger methods.
 */
using System;

namespace ZalraVo.Server.Monitoring
{
    public class StringToFunc
    {
        public static Func<string> Convert(string text)
        {
            return () => text;
        }
    }
}
