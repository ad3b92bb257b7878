using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ZalraVo.Common
{
    /// <summary>
    /// Builds the short log form of a message: the owner's type name, then "Name=Value" entries in
    /// the order they were appended, e.g. "CancelOrderRequest ClReqId=7, OrderId=#42". Values are
    /// written in the invariant culture, a null as "null", and a sequence as "[a, b]".
    /// </summary>
    public class BriefToStringBuilder
    {
        private readonly StringBuilder builder = new StringBuilder();
        private int count;

        public BriefToStringBuilder()
        {
        }

        public BriefToStringBuilder(object owner)
        {
            if (owner != null)
                builder.Append(owner.GetType().Name);
        }

        public BriefToStringBuilder Append(string name, object value)
        {
            return AppendEntry(name, FormatValue(value));
        }

        /// <summary>
        /// Leaves the entry out when the value is null.
        /// </summary>
        public BriefToStringBuilder AppendNotNull(string name, object value)
        {
            return value == null ? this : Append(name, value);
        }

        /// <summary>
        /// format takes the value as {0}, e.g. "#{0}".
        /// </summary>
        public BriefToStringBuilder AppendNotNull(string name, object value, string format)
        {
            return value == null ? this : AppendEntry(name, string.Format(CultureInfo.InvariantCulture, format, value));
        }

        public string GetResult()
        {
            return builder.ToString();
        }

        private BriefToStringBuilder AppendEntry(string name, string text)
        {
            builder.Append(count == 0 ? (builder.Length == 0 ? "" : " ") : ", ");
            builder.Append(name).Append('=').Append(text);
            count++;
            return this;
        }

        private static string FormatValue(object value)
        {
            if (value == null)
                return "null";

            var sequence = value as IEnumerable;
            if (sequence != null && !(value is string))
                return "[" + string.Join(", ", sequence.Cast<object>().Select(FormatValue)) + "]";

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
