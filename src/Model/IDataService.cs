/*
 * Holds the editable partition table, loads, saves and attaches files, and keeps a log whose
 * changes raise LogInfoChange.
 */
namespace FalPTTool.Model
{
    using System;
    using System.Collections.ObjectModel;

    public interface IDataService
    {
        ObservableCollection<FalPartition> FalPartitionTable { get; set; }
        string LogInfo { get; }
        event EventHandler LogInfoChange;
        bool LoadFile(string filePath);
        bool SaveFile(string filePath);
        bool AttachFile(string filePath);
        void LogPrint(string Text);
    }
}
