/*
 * Checks the period-to-folder path format, the refusal of a file system other than NTFS, and that
 * a chunk store reads the descriptor file of its series. Tests that touch the disk work in a new
 * GUID-named folder under the temp path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Xunit;
using ZalraVo.Common.Time;
using ZalraVo.Server.Monitoring;
using ZalraVo.Server.QuoteHistory.Serialization;
using ZalraVo.Server.QuoteHistory.Store;

namespace ZalraVo.Server.QuoteHistory.Store.Ntfs.Tests
{
    // Only what runs without Win32: AlphaFS's own calls fail off Windows, so writes, moves and
    // deletes are not reached here.
    public class NtfsStoreTests
    {
        /// <summary>
        /// Each level adds one zero-padded folder, year first, joined by backslashes: 2015-03-07
        /// 14:25:09 at Hour gives 2015\03\07\14.
        /// </summary>
        [Theory]
        [InlineData(TimeInterval.Year, @"2015")]
        [InlineData(TimeInterval.Month, @"2015\03")]
        [InlineData(TimeInterval.Day, @"2015\03\07")]
        [InlineData(TimeInterval.Hour, @"2015\03\07\14")]
        [InlineData(TimeInterval.Minute, @"2015\03\07\14\25")]
        [InlineData(TimeInterval.Second, @"2015\03\07\14\25\09")]
        public void RelativePathHasOneFolderPerLevelDownToTheStorageLevel(TimeInterval storageLevel, string expected)
        {
            var periodStart = new DateTime(2015, 3, 7, 14, 25, 9);

            Assert.Equal(expected, periodStart.ToString(HistoryPath.GetRelativePathFormat(storageLevel), CultureInfo.InvariantCulture));
        }

        [Fact]
        public void RelativePathRefusesALevelWithoutFolders()
        {
            // Week has no folder level, and the lookup reports it as KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => HistoryPath.GetRelativePathFormat(TimeInterval.Week));
        }

        [Fact]
        public void StoreRefusesAFileSystemOtherThanNtfs()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            // The temp path is expected to lie on another file system, and the failed constructor
            // leaves no folder behind.
            var error = Assert.Throws<NotSupportedException>(() => new NtfsHistoryStore(folder, new NullMonitoringService()));

            Assert.EndsWith(" filesystem is not supported.", error.Message);
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void ChunkStoreLoadsTheDescriptorFileOfItsSeries()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var day = new DateTime(2024, 1, 2);
                var descriptors = new[]
                {
                    new FileChunkDescriptor(new ChunkId(day, TimeInterval.Day, 0), new Crc32Hash(0xCBF43926)),
                    new FileChunkDescriptor(new ChunkId(day, TimeInterval.Day, 1), new Crc32Hash(7))
                };
                // The descriptor file is written as ticks.zip in the series folder, with the same
                // name and Day interval that the store is opened with.
                File.WriteAllBytes(Path.Combine(folder, "ticks.zip"), new MetaFileSerializer("ticks", TimeInterval.Day).Serialize(descriptors));

                using (var store = new NtfsChunkStore(folder, "EURUSD", TimeInterval.Day, "ticks", new NullMonitoringService()))
                {
                    var metadata = store.GetMetadata();

                    // Keys and hashes come back in the order the descriptors were written.
                    Assert.Equal(new[] { descriptors[0].Id, descriptors[1].Id }, metadata.Keys);
                    Assert.Equal(new[] { descriptors[0].Hash, descriptors[1].Hash }, metadata.Values);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
