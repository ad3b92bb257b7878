using System;
using System.Globalization;
using ZalraVo.Common.Business;

namespace ZalraVo.Server.QuoteHistory.Serialization
{
	/// <summary>
	/// A bar as one invariant line, tab separated: time, open, high, low, close, volume, e.g.
	/// "2015.03.02 10:00:00.000	1.1012	1.1020	1.1008	1.1015	42". Prices keep their decimal
	/// scale, so a line reads back to an equal bar.
	/// </summary>
	public class BarFormatter : IFormatter<HistoryBar>
	{
		public static readonly BarFormatter Instance = new BarFormatter();

		private const char Separator = '\t';
		private const string TimeFormat = "yyyy.MM.dd HH:mm:ss.fff";
		private static readonly IFormatProvider Invariant = CultureInfo.InvariantCulture;

		protected BarFormatter()
		{
		}

		public string Serialize(HistoryBar item)
		{
			return string.Join(Separator.ToString(), item.Time.ToString(TimeFormat, Invariant), item.Open.ToString(Invariant),
				item.Hi.ToString(Invariant), item.Low.ToString(Invariant), item.Close.ToString(Invariant), item.Volume.ToString(Invariant));
		}

		public HistoryBar Deserialize(string line)
		{
			var fields = line.Split(Separator);
			if (fields.Length != 6)
				throw new FormatException("Unexpected bar line: " + line);
			return new HistoryBar
			{
				Time = DateTime.ParseExact(fields[0], TimeFormat, Invariant, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
				Open = ParsePrice(fields[1]),
				Hi = ParsePrice(fields[2]),
				Low = ParsePrice(fields[3]),
				Close = ParsePrice(fields[4]),
				Volume = uint.Parse(fields[5], NumberStyles.None, Invariant)
			};
		}

		private static decimal ParsePrice(string text)
		{
			return decimal.Parse(text, NumberStyles.Number, Invariant);
		}
	}
}
