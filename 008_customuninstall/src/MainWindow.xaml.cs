using Wpf.Ui.Controls;

namespace custom_uninstall
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : jaltevo.UI.Windows.OPMainWindow
    {
        public MainWindow()
        {
            // Builds the toolsbar title bar declared in MainWindow.xaml.
            InitializeComponent();
        }
    }
}
