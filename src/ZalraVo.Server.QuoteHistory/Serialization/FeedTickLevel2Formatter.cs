using System;
using System.Globalization;
using System.Linq;
using System.Text;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;

namespace ZalraVo.Server.QuoteHistory.Serialization
{
	/// <summary>
	/// A tick with its whole book as one invariant line, tab separated: the id, the number of
	/// bids, then price and volume of every level in book order (bids, then asks).
	/// </summary>
	public class FeedTickLevel2Formatter : IFormatter<TickValue>
	{
		public static readonly FeedTickLevel2Formatter Instance = new FeedTickLevel2Formatter();

		private const char Separator = FeedTickFormatter.Separator;

		protected FeedTickLevel2Formatter()
		{
		}

		public string Serialize(TickValue item)
		{
			var records = item.Level2.ToArray();
			var bidCount = records.Count(record => record.Type == FxPriceType.Bid);
			var line = new StringBuilder(item.Id.ToString());
			line.Append(Separator).Append(bidCount.ToString(CultureInfo.InvariantCulture));
			foreach (var record in records)
				line.Append(Separator).Append(FeedTickFormatter.FormatLevel(record));
			return line.ToString();
		}

		public TickValue Deserialize(string line)
		{
			var fields = line.Split(Separator);
			if (fields.Length < 2 || fields.Length % 2 != 0)
				throw new FormatException("Unexpected level 2 tick line: " + line);
			var bidCount = int.Parse(fields[1], NumberStyles.None, CultureInfo.InvariantCulture);
			var records = new FeedLevel2Record[(fields.Length - 2) / 2];
			for (var i = 0; i < records.Length; i++)
				records[i] = FeedTickFormatter.ParseLevel(i < bidCount ? FxPriceType.Bid : FxPriceType.Ask, fields, 2 + 2 * i);
			return new TickValue(FeedTickId.Parse(fields[0]), records);
		}
	}
}
