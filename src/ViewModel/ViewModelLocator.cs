namespace FalPTTool.ViewModel
{
    using FalPTTool.Model;
    using GalaSoft.MvvmLight.Ioc;

    /// <summary>
    /// Registers the data service and the view models, and hands them to the views through bindings.
    /// </summary>
    public class ViewModelLocator
    {
        static ViewModelLocator()
        {
            SimpleIoc.Default.Register<IDataService, DataService>();
            SimpleIoc.Default.Register<MainViewModel>();
        }

        public MainViewModel Main
        {
            get { return SimpleIoc.Default.GetInstance<MainViewModel>(); }
        }

        public static void Cleanup()
        {
            SimpleIoc.Default.GetInstance<MainViewModel>().Cleanup();
            SimpleIoc.Default.Unregister<MainViewModel>();
        }
    }
}
