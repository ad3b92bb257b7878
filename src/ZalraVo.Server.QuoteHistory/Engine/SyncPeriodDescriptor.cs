/*
 * Holds three values for one chunk period during synchronization: the period itself, the file
 * chunk descriptors from the sync source, and those from the sync target. The value is immutable
 * once it has been constructed.
 */
using System.Collections.Generic;
using ZalraVo.Server.QuoteHistory.Store;

namespace ZalraVo.Server.QuoteHistory.Engine
{
	public struct SyncPeriodDescriptor
	{
		private readonly ChunkPeriod period;
		private readonly IList<FileChunkDescriptor> syncSource;
		private readonly IList<FileChunkDescriptor> syncTarget;

		public SyncPeriodDescriptor(ChunkPeriod period, IList<FileChunkDescriptor> syncSource, IList<FileChunkDescriptor> syncTarget)
		{
			this.period = period;
			this.syncSource = syncSource;
			this.syncTarget = syncTarget;
		}

		public ChunkPeriod Period => period;
		public IList<FileChunkDescriptor> SyncSource => syncSource;
		public IList<FileChunkDescriptor> SyncTarget => syncTarget;
	}
}
