/*
 * Identifies a stored chunk by its id and hash, without its content. It is the value that
 * ChunkDescriptorFormatter writes and reads as one line.
 */
using System;

namespace ZalraVo.Server.QuoteHistory.Store
{
	public struct FileChunkDescriptor : IEquatable<FileChunkDescriptor>
	{
		private readonly ChunkId id;
		private readonly Crc32Hash hash;

		public FileChunkDescriptor(ChunkId id, Crc32Hash hash)
		{
			this.id = id;
			this.hash = hash;
		}

		public ChunkId Id
		{
			get { return id; }
		}

		public Crc32Hash Hash
		{
			get { return hash; }
		}

		#region IEquatable<FileChunkDescriptor> implementation

		public override bool Equals(object obj)
		{
			// A null object, or an object of any other type, is not equal.
			if (ReferenceEquals(null, obj)) return false;
			if (obj.GetType() != typeof (FileChunkDescriptor)) return false;
			return Equals((FileChunkDescriptor) obj);
		}

		public bool Equals(FileChunkDescriptor other)
		{
			// Two descriptors are equal when both id and hash match; GetHashCode uses the same two
			// fields, so the two stay consistent.
			return other.id.Equals(id) && other.hash.Equals(hash);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return (id.GetHashCode() * 397) ^ hash.GetHashCode();
			}
		}

		public static bool operator ==(FileChunkDescriptor left, FileChunkDescriptor right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(FileChunkDescriptor left, FileChunkDescriptor right)
		{
			return !left.Equals(right);
		}

		#endregion IEquatable<FileChunkDescriptor> implementation
	}
}
