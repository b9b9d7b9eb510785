/*
 * Shows the updater window: once loaded it registers itself under "updater" and starts the update
 * on a background thread. It runs PatchUpdater when the current model has a non-blank PatchUrl and
 * the full Updater otherwise. The other handlers drag, minimize, maximize and close the window.
 */
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace update
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>


    public partial class MainWindow : updater.UI.Windows.WindowBaseEx
    {
        public MainWindow()
        {
            InitializeComponent();
            this.Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            updater.Tools.WindowManagementHelper.AddWin<MainWindow>(this, "updater");

            // IsBackground lets the process exit on shutdown without waiting for this thread, and
            // the update runs off the UI thread.
            new Thread(() =>
            {
                if (!string.IsNullOrWhiteSpace(ViewModel.ViewModelLocator.Main.CurrentUpdater.PatchUrl))
                {
                    ViewModel.ViewModelLocator.Main.PatchUpdater();
                    return;
                }

                ViewModel.ViewModelLocator.Main.Updater();
            }) { IsBackground = true }.Start();
        }

        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // UseShellExecute = true opens the address with the system's default handler.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.vendor-site.example") { UseShellExecute = true });
        }

        private void Move_Click(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void BtnMax_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between Normal and Maximized; from Minimized it goes to Normal.
            this.WindowState= this.WindowState==WindowState.Normal?WindowState.Maximized: WindowState.Normal; 
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Button_Click, this ends the app without calling CloseUpdate.
            Application.Current.Shutdown();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ViewModelLocator.Main.CloseUpdate();
            SystemCommands.CloseWindow(this);
        }

        private void Grid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
