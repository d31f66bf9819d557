namespace FalPTTool.Model
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// One entry of a FAL partition table as the device stores it: 64 bytes, little-endian.
    /// uint32 magic_word, char name[24], char flash_name[24], int32 offset, uint32 len, uint32 reserved.
    /// </summary>
    public class FalPartition
    {
        private const uint MagicWord = 0x45503130;
        public const int Size = 64;
        private const int NameSize = 24;

        public string Name { get; set; } = string.Empty;
        public string FlashName { get; set; } = string.Empty;
        public int Offset { get; set; }
        public uint Length { get; set; }
        public uint Reserved { get; set; }

        /// <summary>
        /// Fills this entry from a 64-byte block. Returns false, leaving the entry as it was, when the
        /// block is shorter than an entry or does not start with the magic word.
        /// </summary>
        public bool GetFalPartition(byte[] bytes)
        {
            if (bytes.Length < Size || BitConverter.ToUInt32(bytes, 0) != MagicWord)
                return false;
            Name = GetString(bytes, 4);
            FlashName = GetString(bytes, 4 + NameSize);
            Offset = BitConverter.ToInt32(bytes, 52);
            Length = BitConverter.ToUInt32(bytes, 56);
            Reserved = BitConverter.ToUInt32(bytes, 60);
            return true;
        }

        public static byte[] GetBytes(IEnumerable<FalPartition> falPartitionTable)
        {
            return falPartitionTable.SelectMany(falPartition =>
            {
                byte[] bytes = new byte[Size];
                BitConverter.GetBytes(MagicWord).CopyTo(bytes, 0);
                SetString(falPartition.Name, bytes, 4);
                SetString(falPartition.FlashName, bytes, 4 + NameSize);
                BitConverter.GetBytes(falPartition.Offset).CopyTo(bytes, 52);
                BitConverter.GetBytes(falPartition.Length).CopyTo(bytes, 56);
                BitConverter.GetBytes(falPartition.Reserved).CopyTo(bytes, 60);
                return bytes;
            }).ToArray();
        }

        /// <summary>
        /// The table at the end of a bootloader image: the trailing run of 64-byte blocks that are
        /// entries, in file order.
        /// </summary>
        public static List<FalPartition> GetFalPartitionTable(byte[] image)
        {
            List<FalPartition> falPartitionTable = new List<FalPartition>();
            FalPartition falPartition = new FalPartition();
            for (int end = image.Length; end >= Size && falPartition.GetFalPartition(image.Skip(end - Size).Take(Size).ToArray()); end -= Size)
            {
                falPartitionTable.Insert(0, falPartition);
                falPartition = new FalPartition();
            }
            return falPartitionTable;
        }

        public static string GenerateJsonString(IEnumerable<FalPartition> falPartitionTable)
        {
            return JsonConvert.SerializeObject(falPartitionTable, Formatting.Indented);
        }

        public static List<FalPartition> GetFalPartitionTable(string json)
        {
            return JsonConvert.DeserializeObject<List<FalPartition>>(json);
        }

        private static string GetString(byte[] bytes, int index)
        {
            return Encoding.ASCII.GetString(bytes, index, NameSize).Split('\0')[0];
        }

        private static void SetString(string text, byte[] bytes, int index)
        {
            byte[] textBytes = Encoding.ASCII.GetBytes(text);
            Array.Copy(textBytes, 0, bytes, index, Math.Min(textBytes.Length, NameSize));
        }
    }
}
