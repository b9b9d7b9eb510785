using GalaSoft.MvvmLight.Threading;

namespace update.ViewModel
{
    /// <summary>
    /// Holds the one MainViewModel that EntryPoint fills and MainWindow binds to.
    /// </summary>
    public static class ViewModelLocator
    {
        public static MainViewModel Main { get; private set; }

        /// <summary>
        /// Runs on the thread that later runs the App, so DispatcherHelper posts to the UI thread.
        /// </summary>
        public static void Initialize()
        {
            DispatcherHelper.Initialize();
            Main = new MainViewModel();
        }
    }
}
