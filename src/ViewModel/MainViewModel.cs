/*
 * Binds the main window to the data service: each command opens a file dialog and passes the
 * chosen path on, and log text reaches the view by turning LogInfoChange into a LogInfo property
 * change.
 */
namespace FalPTTool.ViewModel
{
    using FalPTTool.Model;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.CommandWpf;
    using Microsoft.Win32;
    using System.Collections.ObjectModel;

    public class MainViewModel : ViewModelBase
    {
        public MainViewModel(IDataService dataService)
        {
            DataService = dataService;
            // An empty table lets rows be added in the grid before anything is loaded.
            DataService.FalPartitionTable = new ObservableCollection<FalPartition>();
            // LogInfo only forwards to the service, so without this relay the bound log text would
            // never refresh.
            DataService.LogInfoChange += (sender, e) => RaisePropertyChanged("LogInfo");
            LoadCommand = new RelayCommand(() =>
            {
                OpenFileDialog dialog = new OpenFileDialog { Filter = FileFilter };
                // ShowDialog returns a nullable bool, so comparing with true also skips the null
                // case, and a cancelled dialog does nothing.
                if (dialog.ShowDialog() == true)
                    DataService.LoadFile(dialog.FileName);
            });
            SaveCommand = new RelayCommand(() =>
            {
                SaveFileDialog dialog = new SaveFileDialog { Filter = FileFilter };
                // SaveFile is called while the message is built, so the log line ends with Done or
                // Error according to its result.
                if (dialog.ShowDialog() == true)
                    DataService.LogPrint("Save " + dialog.FileName + (DataService.SaveFile(dialog.FileName) ? " Done" : " Error"));
            });
            AttachCommand = new RelayCommand(() =>
            {
                OpenFileDialog dialog = new OpenFileDialog { Filter = FileFilter };
                if (dialog.ShowDialog() == true)
                    DataService.LogPrint("Attach " + dialog.FileName + (DataService.AttachFile(dialog.FileName) ? " Done" : " Error"));
            });
        }

        /// <summary>
        /// Pairs of label and pattern, and the same filter serves all three dialogs.
        /// </summary>
        private const string FileFilter = "JSON (*.json)|*.json|Bootloader image (*.bin)|*.bin|All files (*.*)|*.*";

        /// <summary>
        /// The table is bound through the data service, which raises its own change.
        /// </summary>
        public IDataService DataService { get; }
        public string LogInfo
        {
            get { return DataService.LogInfo; }
        }
        public RelayCommand LoadCommand { get; }
        public RelayCommand SaveCommand { get; }
        public RelayCommand AttachCommand { get; }
    }
}
