/*
 * Code-behind for the main window: it builds the XAML-defined content and calls
 * ViewModelLocator.Cleanup as soon as the window starts closing.
 */
namespace FalPTTool
{
    using FalPTTool.ViewModel;
    using System.ComponentModel;
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ViewModelLocator.Cleanup();
        }
    }
}
