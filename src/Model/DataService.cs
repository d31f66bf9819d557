/*
 * Keeps a partition table and a growing text log, and raises PropertyChanged for both. LoadFile
 * reads a file whole and replaces the table, parsing it as JSON text when the file has no zero
 * byte and as binary otherwise. SaveFile writes the table as JSON when the extension is exactly
 * "json". Otherwise it keeps the file's leading content, drops the partition records already at
 * its end, and appends the current table's bytes. AttachFile appends the table's bytes without
 * dropping anything. Messages go through LogPrint.
 */
namespace FalPTTool.Model
{
    using GalaSoft.MvvmLight;
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;

    public class DataService : IDataService, INotifyPropertyChanged
    {
        /// <summary>
        /// Replacing the whole collection raises PropertyChanged through the setter; edits inside
        /// the collection notify through ObservableCollection itself.
        /// </summary>
        private ObservableCollection<FalPartition> _falPartitionTable;

        public DataService()
        {
            LogInfo = string.Empty;
        }

        public ObservableCollection<FalPartition> FalPartitionTable
        {
            get { return _falPartitionTable; }
            set
            {
                _falPartitionTable = value;
                OnPropertyChanged("FalPartitionTable");
            }
        }

        /// <summary>
        /// Only this class sets it. Each LogPrint appends text plus "\n", so the log only grows.
        /// </summary>
        public string LogInfo { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised with a null sender and null args, so listeners must read LogInfo themselves.
        /// </summary>
        public event EventHandler LogInfoChange;

        private void OnPropertyChanged(string PropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }

        /// <summary>
        /// A file counts as text when none of its bytes is zero, and the scan stops at the first
        /// zero. Bytes 7B 0A give true, 7B 00 gives false, and an empty file gives true because the
        /// loop never runs.
        /// </summary>
        private bool CheckIsTextFile(string fileName)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                bool IsText = true;
                try
                {
                    for (int i = 0, length = (int)stream.Length; (i < length) & IsText; i++)
                    {
                        int readByte = stream.ReadByte();
                        IsText = readByte != 0;
                    }
                    return IsText;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (stream != null)
                        stream.Close();
                }
            }
        }

        /// <summary>
        /// The extension is the text after the last "." and is compared case-sensitively, so
        /// "a.json" takes the JSON path but "a.JSON" is written as binary.
        /// </summary>
        public bool SaveFile(string filePath)
        {
            LogPrint("Save partition to " + filePath);
            // OpenOrCreate keeps the existing bytes so the binary path can read and keep them,
            // while Create empties a JSON target.
            FileMode fileMode = FileMode.OpenOrCreate;
            if (filePath.Substring(filePath.LastIndexOf(".") + 1, filePath.Length - filePath.LastIndexOf(".") - 1) == "json")
            {
                fileMode = FileMode.Create;
            }
            using (FileStream stream = new FileStream(filePath, fileMode))
            {
                try
                {
                    byte[] bytes;
                    if (filePath.Substring(filePath.LastIndexOf(".") + 1, filePath.Length - filePath.LastIndexOf(".") - 1) == "json")
                    {
                        //json text file
                        bytes = Encoding.Default.GetBytes(FalPartition.GenerateJsonString(FalPartitionTable));
                    }
                    else
                    {
                        FalPartition falPartitionTemp = new FalPartition();
                        int falPartitionLength = FalPartition.Size;
                        // A file no longer than one record is not read at all and is replaced by
                        // the table bytes.
                        if (stream.Length > falPartitionLength)
                        {
                            bytes = new byte[stream.Length];
                            stream.Read(bytes, 0, bytes.Length);
                            // Drops one record from the end each time the last Size bytes parse as
                            // a partition. A file of N bytes followed by two records loops twice
                            // and leaves N bytes.
                            while (falPartitionTemp.GetFalPartition(bytes.Skip(bytes.Length - falPartitionLength).ToArray()))
                            {
                                // remove partition
                                bytes = bytes.Take(bytes.Length - falPartitionLength).ToArray();
                            }
                            // add partition
                            byte[] falPartitions = FalPartition.GetBytes(FalPartitionTable);
                            // The kept content comes first, then the new table.
                            byte[] combinedByte = new byte[falPartitions.Length + bytes.Length];
                            Array.Copy(bytes, combinedByte, bytes.Length);
                            Array.Copy(falPartitions, 0, combinedByte, bytes.Length, falPartitions.Length);
                            bytes = combinedByte;
                        }
                        else
                        {
                            // new file
                            bytes = FalPartition.GetBytes(FalPartitionTable);
                        }
                        // Reading moved the position to the end, so it goes back to 0 and the
                        // write replaces the file from its start.
                        stream.Seek(0, SeekOrigin.Begin);
                    }
                    stream.Write(bytes, 0, bytes.Length);
                    // Trims leftover bytes when the new content is shorter than the old file, for
                    // example after partitions are removed.
                    stream.SetLength(bytes.Length);
                    return true;
                }
                catch
                {
                    // Any failure returns false without a log entry.
                    return false;
                }
            }
        }
        /// <summary>
        /// Unlike SaveFile, this keeps any records already at the end, so repeated calls stack
        /// tables in the file.
        /// </summary>
        public bool AttachFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                LogPrint(filePath + " is not exists");
                return false;
            }
            try
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Append))
                {
                    byte[] bytes = FalPartition.GetBytes(FalPartitionTable);
                    stream.Write(bytes, 0, bytes.Length);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
        public bool LoadFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                LogPrint(filePath + " is not exists");
                return false;
            }
            // Text or binary parsing is chosen only from the zero-byte check, whatever the
            // extension.
            if (CheckIsTextFile(filePath))
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        byte[] bytes = new byte[stream.Length];
                        stream.Read(bytes, 0, bytes.Length);
                        // Encoding.Default matches what SaveFile writes. If parsing throws, the
                        // assignment never happens and the old table stays.
                        FalPartitionTable = new ObservableCollection<FalPartition>(FalPartition.GetFalPartitionTable(Encoding.Default.GetString(bytes)));
                        LogPrint("Load Json " + filePath + " Done");
                        return true;
                    }
                    catch (Exception ex)
                    {
                        LogPrint("Load " + filePath + " Error: " + ex.Message);
                        return false;
                    }
                }
            }
            else
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        byte[] bytes = new byte[stream.Length];
                        stream.Read(bytes, 0, bytes.Length);
                        FalPartitionTable = new ObservableCollection<FalPartition>(FalPartition.GetFalPartitionTable(bytes));
                        LogPrint("Load Bootloader " + filePath + " Done");
                        return true;
                    }
                    catch (Exception ex)
                    {
                        LogPrint("Load " + filePath + " Error: " + ex.Message);
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Appends the line first, then raises PropertyChanged and LogInfoChange, so both see the
        /// new text.
        /// </summary>
        public void LogPrint(string Text)
        {
            LogInfo = LogInfo + Text + "\n";
            OnPropertyChanged("LogInfo");
            LogInfoChange?.Invoke(null, null);
        }
    }
}
