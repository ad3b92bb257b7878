/*
 * Persists one symbol's quote-history chunks as rows of a single SQLite table, keyed by a 64-bit
 * path built from the chunk's start time and part number, along with the blob and its CRC32. The
 * constructor creates the table if it is missing and loads every path and hash into a sorted
 * in-memory index, which is exposed as Metadata. Read, Write and Delete each run one parameterised
 * command through UsingCommand. UsingCommand uses the transaction's connection when one is given
 * and otherwise opens a short-lived connection from the factory.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using ZalraVo.BusinessObjects;
using ZalraVo.Common.Time;
using ZalraVo.Server.QuoteHistory;
using ZalraVo.Server.Monitoring;

namespace ZalraVo.Server.QuoteHistory.Store.SQLite
{
	public class SQLiteChunkStore : ChunkStoreBase<SQLiteTransaction>
	{
		private readonly Func<SQLiteConnection> connectionFactory;
		private readonly string tableName;
		private readonly TimeInterval storageLevel;
		/// <summary>
		/// Sorted index of every stored chunk and its hash; it is filled at construction and can be
		/// replaced through Metadata.
		/// </summary>
		private SortedList<ChunkId, Crc32Hash> hashes;

		public SQLiteChunkStore(
			string symbol,
			Func<SQLiteConnection> connectionFactory,
			string tableName,
			TimeInterval storageLevel,
			IMonitoringService monitoringService)
			: base(symbol, tableName, storageLevel, monitoringService)
		{
			this.connectionFactory = connectionFactory;
			// Doubling ']' keeps the name valid inside the [ ] quoting used by every statement
			// below.
			this.tableName = tableName == null ? null : tableName.Replace("]", "]]");
			this.storageLevel = storageLevel;

			using (var connection = connectionFactory())
			{
				using (var cmd = connection.CreateCommand())
				{
					cmd.CommandText = @"
CREATE TABLE IF NOT EXISTS
[" + this.tableName + @"] (
Path BIGINT NOT NULL PRIMARY KEY ASC,
File BLOB NOT NULL,
Hash INT NOT NULL
)";
					cmd.ExecuteNonQuery();

					// This runs after CREATE TABLE, so a brand-new table yields an empty index
					// rather than a query error.
					this.hashes = ReadMetadata(cmd);
				}
			}
		}

		protected override SortedList<ChunkId, Crc32Hash> Metadata
		{
			get
			{
				return hashes;
			}
			set
			{
				hashes = value;
			}
		}

		protected override FileChunk Read(ChunkId id, Crc32Hash hash, ChunkStoreTransaction<SQLiteTransaction> transaction)
		{
			return UsingCommand(transaction, cmd =>
			{
				cmd.CommandText = @"
SELECT Hash, File
FROM [" + tableName + @"]
WHERE Path=@path";

				var path = IdToPath(id);
				cmd.Parameters.AddWithValue("@path", path);

				using (var reader = cmd.ExecuteReader())
				{
					reader.Read();
					var storedHash = reader.GetInt32(0);
					// The column holds the hash bits as a signed 32-bit value, so the in-memory
					// hash is reinterpreted the same way before comparing; a mismatch means the
					// index and the table disagree.
					if (storedHash != unchecked((int)(uint)hash))
						throw new InvalidDataException("In-memory metadata hash " + hash + " differs from persisted hash " + storedHash + ".");

					// With a null buffer, GetBytes returns the blob length, which sizes the array
					// that the next call fills.
					var dataLength = reader.GetBytes(1, 0, null, 0, 0);
					
					byte[] data = new byte[dataLength];
					reader.GetBytes(1, 0, data, 0, Convert.ToInt32(dataLength));
					var res = new FileChunk(id, data, hash);
					return res;
				}
			});
		}

		protected override void Write(FileChunk file, ChunkStoreTransaction<SQLiteTransaction> transaction)
		{
			UsingCommand(transaction, cmd =>
			{
				cmd.CommandText = @"
REPLACE INTO [" + tableName + @"] (Path, File, Hash)
VALUES (@path, @file, @hash)
";
				var path = IdToPath(file.Id);
				cmd.Parameters.AddWithValue("@path", path);
				cmd.Parameters.AddWithValue("@file", file.Content);
				cmd.Parameters.AddWithValue("@hash", (uint)file.Hash);
				return cmd.ExecuteNonQuery();
			});
		}

		protected override void Delete(ChunkId id, ChunkStoreTransaction<SQLiteTransaction> transaction)
		{
			UsingCommand(transaction, cmd =>
			{
				cmd.CommandText = @"
DELETE FROM [" + tableName + @"]
WHERE Path=@path";
				var path = IdToPath(id);
				cmd.Parameters.AddWithValue("@path", path);
				return cmd.ExecuteNonQuery();
			});
		}

		private long IdToPath(ChunkId id)
		{
			// For example, a start of 630000000000000000 ticks with part 3 gives path
			// 630000000000000003. PathToId inverts this only while start ticks are multiples of
			// 10000 and the part number stays below 10000.
			return id.Period.StartsAt.Ticks + id.PartNumber;
		}

		public ChunkId PathToId(long path)
		{
			var partNumber = Convert.ToByte(path % 10000);
			var startsAt = new DateTime(path - partNumber);
			var id = new ChunkId(startsAt, storageLevel, partNumber);
			return id;
		}

		private SortedList<ChunkId, Crc32Hash> ReadMetadata(SQLiteCommand cmd)
		{
			cmd.CommandText = @"
SELECT Path, Hash
FROM [" + tableName + @"]
ORDER BY Path ASC
";
			using (var reader = cmd.ExecuteReader())
			{
				var res = new SortedList<ChunkId, Crc32Hash>();
				while (reader.Read())
				{
					var path = reader.GetInt64(0);
					var hash = new Crc32Hash(unchecked((uint)reader.GetInt32(1)));
					var chunkId = PathToId(path);
					res.Add(chunkId, hash);
				}
				return res;
			}
		}

		private T UsingCommand<T>(ChunkStoreTransaction<SQLiteTransaction> transaction, Func<SQLiteCommand, T> action)
		{
			var connection = CreateConnection(transaction);
			try
			{
				using (var cmd = connection.CreateCommand())
				{
					return action(cmd);
				}
			}
			finally
			{
				// Only connections opened here are disposed; a transaction's connection stays open
				// for its later commands.
				if (transaction == null) connection.Dispose();
			}
		}

		private SQLiteConnection CreateConnection(ChunkStoreTransaction<SQLiteTransaction> transaction)
		{
			if (transaction != null) return transaction.InnerTransaction.Connection;
			return connectionFactory();
		}
	}
}
