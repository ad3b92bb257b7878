/*
 * Pairs a chunk's id and hash with its raw bytes; GetDescriptor drops the bytes to give the
 * descriptor form.
 */
using System;

namespace ZalraVo.Server.QuoteHistory.Store
{
	public class FileChunk : IEquatable<FileChunk>, IChunk
	{
		private readonly ChunkId id;
		private readonly Crc32Hash hash;
		private readonly byte[] content;

		public FileChunk(FileChunkDescriptor descriptor, byte[] content)
			: this(descriptor.Id, content, descriptor.Hash) { }

		public FileChunk(ChunkId id, byte[] content, Crc32Hash hash)
		{
			if (content == null)
				throw new ArgumentNullException("content");

			this.id = id;
			this.hash = hash;
			// The array is kept as given and not copied, so later changes made by the caller show
			// through Content.
			this.content = content;
		}

		public byte[] Content
		{
			get { return content; }
		}

		public ChunkId Id
		{
			get { return id; }
		}

		public Crc32Hash Hash
		{
			get { return hash; }
		}

		public FileChunkDescriptor GetDescriptor()
		{
			return new FileChunkDescriptor(id, hash);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Requires an exact type match, so an instance of a derived type never equals a
			// FileChunk.
			if (obj.GetType() != typeof (FileChunk)) return false;
			return Equals((FileChunk) obj);
		}

		public override string ToString()
		{
			return id.ToString();
		}

		#region IEquatable<FileChunk> members

		public bool Equals(FileChunk other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			// Compares only the id and hash, not Content, so chunks with different bytes but equal
			// hashes count as equal.
			return other.id.Equals(id) && other.hash.Equals(hash);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int result = id.GetHashCode();
				// Combines both hashes with the multiplier 397; unchecked lets the product wrap
				// instead of throwing in a checked build.
				result = (result*397) ^ hash.GetHashCode();
				return result;
			}
		}

		public static bool operator ==(FileChunk left, FileChunk right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(FileChunk left, FileChunk right)
		{
			return !Equals(left, right);
		}

		#endregion
	}
}
