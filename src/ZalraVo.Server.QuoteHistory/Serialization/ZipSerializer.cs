using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace ZalraVo.Server.QuoteHistory.Serialization
{
	/// <summary>
	/// Writes items as a zip archive with one text entry, "&lt;file name&gt;.txt", one formatter
	/// line per item. The hash is the CRC32 of the uncompressed text (the entry's CRC), so the
	/// same items give the same hash on every machine whatever the compressor does. Holds no state
	/// between calls, so one instance serves concurrent callers.
	/// </summary>
	public class ZipSerializer<T, TList> where TList : IList<T>, new()
	{
		private const string LineEnd = "\r\n";
		// A fixed entry time keeps the archive bytes the same for the same items.
		private static readonly DateTime EntryTime = new DateTime(1980, 1, 1);
		private static readonly Encoding TextEncoding = new UTF8Encoding(false);

		private readonly IFormatter<T> formatter;
		private readonly string entryName;

		public ZipSerializer(IFormatter<T> formatter, string fileNameWithoutExtension)
		{
			if (formatter == null)
				throw new ArgumentNullException("formatter");
			this.formatter = formatter;
			entryName = fileNameWithoutExtension + ".txt";
		}

		public byte[] Serialize(IEnumerable<T> items)
		{
			Crc32Hash hash;
			return Serialize(items, out hash);
		}

		public byte[] Serialize(IEnumerable<T> items, out Crc32Hash hash)
		{
			var text = new StringBuilder();
			foreach (var item in items)
				text.Append(formatter.Serialize(item)).Append(LineEnd);
			var content = TextEncoding.GetBytes(text.ToString());
			hash = Crc32Hash.Compute(content);

			using (var output = new MemoryStream())
			{
				using (var zip = new ZipOutputStream(output) { IsStreamOwner = false })
				{
					zip.PutNextEntry(new ZipEntry(entryName) { DateTime = EntryTime, Size = content.Length });
					zip.Write(content, 0, content.Length);
					zip.CloseEntry();
				}
				return output.ToArray();
			}
		}

		public TList Deserialize(byte[] file)
		{
			Crc32Hash hash;
			return Deserialize(file, out hash);
		}

		/// <summary>
		/// Reads the first entry; the zip stream checks its CRC. Empty lines are skipped.
		/// </summary>
		public TList Deserialize(byte[] file, out Crc32Hash hash)
		{
			byte[] content;
			using (var zip = new ZipInputStream(new MemoryStream(file)))
			{
				if (zip.GetNextEntry() == null)
					throw new InvalidDataException("The history file holds no entry.");
				using (var buffer = new MemoryStream())
				{
					zip.CopyTo(buffer);
					content = buffer.ToArray();
				}
			}
			hash = Crc32Hash.Compute(content);

			var items = new TList();
			using (var reader = new StringReader(TextEncoding.GetString(content)))
			{
				for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
				{
					if (line.Length > 0)
						items.Add(formatter.Deserialize(line));
				}
			}
			return items;
		}
	}
}
