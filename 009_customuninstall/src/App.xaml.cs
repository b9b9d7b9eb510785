using opaccelerlib;
using Serilog;
using System.Windows;

namespace custom_uninstall
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // Runs from the App constructor, so it precedes InitializeComponent and Run in Main.
            DispatcherHelper.Initialize();
        }
    }
}
