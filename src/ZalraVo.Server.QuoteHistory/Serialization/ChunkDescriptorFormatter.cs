/*
 * Turns a chunk descriptor into one text line and back. The line holds the chunk's start time at
 * the precision of the constructor's storage level, an optional colon and part number, a tab, and
 * then the hash text. Deserialize rebuilds the ChunkId from the parsed time, that same level and
 * the part number, so a formatter only reads lines written at its own level.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using ZalraVo.Common.Time;
using ZalraVo.Server.QuoteHistory.Store;
using Crc32Hash = ZalraVo.Server.QuoteHistory.Crc32Hash;

namespace ZalraVo.Server.QuoteHistory.Serialization
{
	public class ChunkDescriptorFormatter : IFormatter<FileChunkDescriptor>
	{
		private const char Separator = '\t';
		private const char PartNumberSeparator = ':';
		private readonly TimeInterval chunkStorageLevel;
		private readonly string dateTimeFormat;

		public ChunkDescriptorFormatter(TimeInterval chunkStorageLevel)
		{
			this.chunkStorageLevel = chunkStorageLevel;

			// Any level missing from the table throws KeyNotFoundException here. Hour4 shares the
			// day format, so the hour of its start is not written.
			dateTimeFormat = DateTimeFormats[chunkStorageLevel];
		}

		private static readonly System.Collections.Generic.SortedList<TimeInterval, string> DateTimeFormats = new System.Collections.Generic.SortedList<TimeInterval, string>
		{
			{TimeInterval.Year, "yyyy"},
			{TimeInterval.Week, "yyyy'/'MM"},
			{TimeInterval.Day, "yyyy'/'MM'/'dd"},
			{TimeInterval.Hour4, "yyyy'/'MM'/'dd"},
			{TimeInterval.Hour, "yyyy'/'MM'/'dd'/'HH"},
			{TimeInterval.Minute, "yyyy'/'MM'/'dd'/'HH'/'mm"},
			{TimeInterval.Second, "yyyy'/'MM'/'dd'/'HH'/'mm'/'ss"}
		};

		public string Serialize(FileChunkDescriptor descriptor)
		{
			var chunkId = descriptor.Id;
			var dateStr = chunkId.Period.StartsAt.ToString(dateTimeFormat, CultureInfo.InvariantCulture);
			var hash = descriptor.Hash;
			// Reserves a quarter of the hash's bit count as characters, for example 8 for a 32-bit
			// hash; the capacity is only a size hint.
			var hashSize = hash.BitCount/4;
			int capacity = dateStr.Length + 1 + hashSize;
			// Part 0 is written with no suffix, and Deserialize reads a line without a colon back
			// as part 0.
			if (chunkId.PartNumber > 0)
				capacity += 4; // for max number in uint8 (the most often case) we need just 3 chars, but let's allocate 4 right now

			var sb = new StringBuilder(dateStr, capacity);
			if (chunkId.PartNumber > 0)
			{
				sb.Append(PartNumberSeparator);
				sb.Append(chunkId.PartNumber);
			}
			sb.Append(Separator);
			sb.Append(hash.ToString());

			return sb.ToString();
		}

		public FileChunkDescriptor Deserialize(string line)
		{
			var splitLine = line.Split(Separator);

			// The last colon marks the part number; the date formats use only slashes, so a colon
			// cannot come from the date.
			int i = splitLine[0].LastIndexOf(PartNumberSeparator);
			byte partNumber;
			DateTime creationTime;
			if (i >= 0)
			{
				// Parsed as a byte, so a part number above 255 throws.
				partNumber = byte.Parse(splitLine[0].Substring(i + 1, splitLine[0].Length - i - 1), CultureInfo.InvariantCulture);
				// The text is read as UTC and returned with UTC kind.
				creationTime = DateTime.ParseExact(splitLine[0].Substring(0, i), dateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
			}
			else
			{
				partNumber = 0;
				creationTime = DateTime.ParseExact(splitLine[0], dateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
			}

			var chunkId = new ChunkId(creationTime, chunkStorageLevel, partNumber);

			var hash = Crc32Hash.Parse(splitLine[1]);

			return new FileChunkDescriptor(chunkId, hash);
		}
	}
}
