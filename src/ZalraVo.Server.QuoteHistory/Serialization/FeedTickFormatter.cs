using System;
using System.Globalization;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;

namespace ZalraVo.Server.QuoteHistory.Serialization
{
	/// <summary>
	/// A tick's id and best prices as one invariant line, tab separated:
	/// "2015.03.02 10:00:00.125-1	1.1012	1000000	1.1014	500000" (id, bid, bid volume, ask, ask
	/// volume). Prices keep their decimal scale and volumes all their digits, so a line reads back
	/// to an equal tick.
	/// </summary>
	public class FeedTickFormatter : IFormatter<TickValue>
	{
		public static readonly FeedTickFormatter Instance = new FeedTickFormatter();

		internal const char Separator = '\t';
		private static readonly IFormatProvider Invariant = CultureInfo.InvariantCulture;

		protected FeedTickFormatter()
		{
		}

		public string Serialize(TickValue item)
		{
			return item.Id.ToString() + Separator + FormatLevel(item.BestBid) + Separator + FormatLevel(item.BestAsk);
		}

		public TickValue Deserialize(string line)
		{
			var fields = line.Split(Separator);
			if (fields.Length != 5)
				throw new FormatException("Unexpected tick line: " + line);
			return new TickValue(FeedTickId.Parse(fields[0]), new[] { ParseLevel(FxPriceType.Bid, fields, 1), ParseLevel(FxPriceType.Ask, fields, 3) });
		}

		internal static string FormatLevel(FeedLevel2Record record)
		{
			return record.Price.ToString(Invariant) + Separator + record.Volume.ToString("R", Invariant);
		}

		/// <summary>
		/// Reads the price at fields[index] and the volume after it.
		/// </summary>
		internal static FeedLevel2Record ParseLevel(FxPriceType type, string[] fields, int index)
		{
			return new FeedLevel2Record
			{
				Type = type,
				Price = decimal.Parse(fields[index], NumberStyles.Number, Invariant),
				Volume = double.Parse(fields[index + 1], NumberStyles.Float, Invariant)
			};
		}
	}
}
