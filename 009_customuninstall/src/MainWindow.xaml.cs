using opaccelerlib;
using opaccelerlib.AntiOperator;
using opaccelerlib.NetService;
using jaltevo.UI.Windows;
using System.Windows;
using Wpf.Ui.Controls;

namespace custom_uninstall
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : OPMainWindow
    {
        public MainWindow()
        {
            // Builds the XAML tree, including the title bar named toolsbar.
            InitializeComponent();
        }
    }
}
