/*
 * Builds four windows. Three node and download-choice windows only load their markup. The
 * download-choice window also hands itself to its view model's load command once loaded. The
 * splash window shows the product name and, when told to close, can open the main window first on
 * its own dispatcher thread.
 */
using opaccelerlib;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using op.MVVM;
using op.OPWIN;
using op.UI;
using op.UI.CustomControl;
using op.UI.Windows;
using Serilog;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Window = System.Windows.Window;

namespace op.OPWIN
{
    public partial class GooglePlayDownloadNodeSelectWindow : OPWindowBase
    {
        public GooglePlayDownloadNodeSelectWindow()
        {
            InitializeComponent();
        }
    }
    public partial class OPGameNodeSelectWindow : OPWindowBase
    {
        public OPGameNodeSelectWindow()
        {
            InitializeComponent();
        }
    }
    public partial class PCGameDownloadChoiceWindow : OPWindowBase
    {
        public PCGameDownloadChoiceWindow()
        {
            InitializeComponent();
            // Running the command from Loaded rather than in the constructor means the view model
            // gets the window only after its visual tree and named elements exist.
            Loaded += (s, e) => ViewModelLocator.PCGameDownloadChoiceVM.WinLoadedCommand.Execute(this);
        }
    }

    public partial class SplashScreenWin : Window
    {
        public SplashScreenWin()
        {
            InitializeComponent();
            appName.Text = opaccelerlib.AppHelper.GetProductName();
        }

        /// <summary>
        /// Dispatcher.Invoke lets a caller on any thread close the splash, and it blocks until the
        /// work is done; with start false the splash just closes and no main window opens.
        /// </summary>
        public void CloseSplashScreenWin(bool start = true)
        {
            Dispatcher.Invoke(() =>
            {
                if (start)
                {
                    var mwin = new MainWindow()
                    {
                        Focusable = true,
                        ShowActivated = true,
                    };
                    // The main window is shown before the splash closes, so at no point between
                    // the two steps is the app left without an open window.
                    mwin.Show();
                }
                this.Close();
            });
        }
    }
}
