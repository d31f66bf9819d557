/*
 * Exercises DataService against real files in a temporary folder that each test instance creates
 * and Dispose deletes. A two-entry table is the fixed expectation: it is loaded from JSON or from
 * the tail of a binary image, saved as JSON or as raw 64-byte entries, and attached to an existing
 * file. Failure cases check that the methods return false, log the problem and leave the table and
 * the disk untouched.
 */
namespace FalPTTool.Tests
{
    using FalPTTool.Model;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Xunit;

    public class DataServiceTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own folder and a
        /// service preloaded with Table().
        /// </summary>
        private readonly DataService _dataService = new DataService { FalPartitionTable = Table() };

        public void Dispose() => Directory.Delete(_folder, true);

        private static ObservableCollection<FalPartition> Table() => new ObservableCollection<FalPartition>
        {
            new FalPartition { Name = "bootloader", FlashName = "onchip_flash", Offset = 0, Length = 0x20000 },
            new FalPartition { Name = "app", FlashName = "norflash0", Offset = 0x20000, Length = 0x60000, Reserved = 7 },
        };

        /// <summary>
        /// Compares the five fields as tuples in order, since FalPartition defines no equality of
        /// its own.
        /// </summary>
        private static void AssertTable(IEnumerable<FalPartition> table) =>
            Assert.Equal(Table().Select(p => (p.Name, p.FlashName, p.Offset, p.Length, p.Reserved)),
                         table.Select(p => (p.Name, p.FlashName, p.Offset, p.Length, p.Reserved)));

        private string Write(byte[] bytes)
        {
            string path = Path.Combine(_folder, "image.bin");
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Filler bytes 0, 1, 2 and so on, wrapping after 255, so in these tests the 64-byte block
        /// just before the table never begins with the magic word.
        /// </summary>
        private static byte[] Prefix(int length) => Enumerable.Range(0, length).Select(i => (byte)i).ToArray();

        private static DataService Loaded(string path)
        {
            DataService dataService = new DataService();
            Assert.True(dataService.LoadFile(path), dataService.LogInfo);
            return dataService;
        }

        [Fact]
        public void LoadsJsonTable()
        {
            string path = Path.Combine(_folder, "table.json");
            // 131072 and 393216 are 0x20000 and 0x60000, the same values Table() holds.
            File.WriteAllText(path, "[{\"Name\":\"bootloader\",\"FlashName\":\"onchip_flash\",\"Offset\":0,\"Length\":131072,\"Reserved\":0},"
                + "{\"Name\":\"app\",\"FlashName\":\"norflash0\",\"Offset\":131072,\"Length\":393216,\"Reserved\":7}]");
            AssertTable(Loaded(path).FalPartitionTable);
        }

        [Theory]
        [InlineData(1000)]
        [InlineData(0)]
        public void LoadsTableFromEndOfBootloaderImage(int prefixLength)
        {
            // With 1000 bytes in front, the table does not sit on a 64-byte boundary counted from
            // the file start, which still loads because entries are read back from the end; 0
            // covers a file that is nothing but the table.
            DataService dataService = Loaded(Write(Prefix(prefixLength).Concat(FalPartition.GetBytes(Table())).ToArray()));
            AssertTable(dataService.FalPartitionTable);
            Assert.Contains("Load Bootloader", dataService.LogInfo);
        }

        [Fact]
        public void SavesJson()
        {
            string path = Path.Combine(_folder, "table.json");
            Assert.True(_dataService.SaveFile(path));
            AssertTable(Loaded(path).FalPartitionTable);
        }

        [Fact]
        public void SavesNewBinaryFileAsEntriesOf64Bytes()
        {
            string path = Path.Combine(_folder, "table.bin");
            Assert.True(_dataService.SaveFile(path));
            byte[] bytes = File.ReadAllBytes(path);
            Assert.Equal(128, bytes.Length);
            // The second entry starts at 64: magic word little-endian at 64, name at 68, flash
            // name at 92 (68 + 24), offset at 116, length at 120, reserved at 124.
            Assert.Equal(new byte[] { 0x30, 0x31, 0x50, 0x45 }, bytes.Skip(64).Take(4));
            Assert.Equal("app\0", Encoding.ASCII.GetString(bytes, 68, 4));
            Assert.Equal("norflash0\0", Encoding.ASCII.GetString(bytes, 92, 10));
            Assert.Equal(0x20000, BitConverter.ToInt32(bytes, 116));
            Assert.Equal(0x60000u, BitConverter.ToUInt32(bytes, 120));
            Assert.Equal(7u, BitConverter.ToUInt32(bytes, 124));
        }

        [Theory]
        [InlineData(4032)]
        [InlineData(0)]
        public void SaveReplacesTableAtEndOfImageAndKeepsContentBefore(int prefixLength)
        {
            // Two 64-byte entries named old0 and old1; the expected file shows they are replaced
            // by the new table, not kept.
            byte[] oldTable = FalPartition.GetBytes(Enumerable.Range(0, 2).Select(i => new FalPartition { Name = "old" + i }));
            string path = Write(Prefix(prefixLength).Concat(oldTable).ToArray());
            Assert.True(_dataService.SaveFile(path));
            Assert.Equal(Prefix(prefixLength).Concat(FalPartition.GetBytes(Table())), File.ReadAllBytes(path));
        }

        [Fact]
        public void AttachAppendsTableToExistingFile()
        {
            byte[] content = Prefix(100).Concat(FalPartition.GetBytes(new[] { new FalPartition { Name = "old" } })).ToArray();
            string path = Write(content);
            Assert.True(_dataService.AttachFile(path));
            // Unlike save, attach keeps the existing trailing entry and adds the table after it.
            Assert.Equal(content.Concat(FalPartition.GetBytes(Table())), File.ReadAllBytes(path));
        }

        [Fact]
        public void LoadAndAttachOfMissingFileFailAndLog()
        {
            string path = Path.Combine(_folder, "missing.bin");
            Assert.False(_dataService.LoadFile(path));
            Assert.False(_dataService.AttachFile(path));
            // Splitting on the message and subtracting one counts its occurrences: one from the
            // load and one from the attach.
            Assert.Equal(2, _dataService.LogInfo.Split(path + " is not exists").Length - 1);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void LoadOfMalformedJsonFailsAndLogsError()
        {
            string path = Path.Combine(_folder, "broken.json");
            File.WriteAllText(path, "[{\"Name\":");
            Assert.False(_dataService.LoadFile(path));
            Assert.Contains("Error", _dataService.LogInfo);
            // The failed load leaves the preloaded table as it was.
            AssertTable(_dataService.FalPartitionTable);
        }
    }
}
