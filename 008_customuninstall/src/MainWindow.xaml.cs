/*
 * Code-behind for the main window. It takes the view model from ViewModelLocator, makes it the
 * DataContext, and routes the window's Loaded and Closed events and the reason check boxes to its
 * commands.
 */
using Wpf.Ui.Controls;
using System.Windows;
using System.Windows.Controls;
using custom_uninstall.MVVM;

namespace custom_uninstall
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : jaltevo.UI.Windows.OPMainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            // The locator in App's resources sets the view models up when it is first fetched.
            FindResource("Locator");
            // This read must come after the FindResource call above. FindResource throws if
            // "Locator" is missing from the resources.
            var vm = ViewModelLocator.MainWinVM;
            DataContext = vm;
            Loaded += (s, e) => vm.MainWinLoadedCommand.Execute(e);
            Closed += (s, e) => vm.MainWinClosedCommand.Execute(e);
        }

        private void Reason_Checked(object sender, RoutedEventArgs e)
        {
            // The clicked CheckBox's Tag is passed as the command argument, so each reason box's
            // Tag selects its type. The cast throws for any sender that is not a CheckBox.
            ViewModelLocator.MainWinVM.CheckUninstallTypeCommand.Execute(((CheckBox)sender).Tag);
        }

        private void Reason_Unchecked(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.MainWinVM.UnCheckUninstallTypeCommand.Execute(((CheckBox)sender).Tag);
        }
    }
}
