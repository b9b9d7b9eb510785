using op.MVVM;
using op.MVVM.Model.Enum;
using opaccelerlib;
using opaccelerlib.NetService.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Navigation;

namespace op
{
    /// <summary>
    /// The client's main window: a menu and the page host, which shows the page that MainWinVM.CurrentPage
    /// names. The updater asks it to quit with window message 0x80F3 to its handle; it closes then.
    /// </summary>
    public partial class MainWindow : Window
    {
        private const int WM_QUIT_FOR_UPDATE = 0x80F3;

        // Pages are navigated to by address, so each visit, going back included, makes a fresh page: a page
        // clears its content when it is left.
        private static readonly Dictionary<MainPage, string> Pages = new Dictionary<MainPage, string>
        {
            [MainPage.PCGamePage] = "PCGameLibPage",
            [MainPage.PCGameAllPage] = "PcGameAllLibPage",
            [MainPage.AndroidGamePage] = "SmallAndroidGameLibPage",
            [MainPage.GameSearchPage] = "GameSearchPage",
            [MainPage.GameDetailPage] = "GameDetailPage",
            [MainPage.PCGameDetailPage] = "GameDetailPage",
        };

        public static MainWindow Instance { get; private set; }

        public MainWindow()
        {
            InitializeComponent();
            Instance = this;
            Application.Current.MainWindow = this;
            WindowManagementHelper.AddWin(this, WindowsResources.AccelerMain);
            Title = AppHelper.GetProductName();
            DataContext = ViewModelLocator.MainWinVM;
            ViewModelLocator.MainWinVM.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(MainWinViewModel.CurrentPage))
                    DispatcherHelper.CheckBeginInvokeOnUI(ShowCurrentPage);
            };
            mainFrame.Navigated += MainFrame_Navigated;
            ShowCurrentPage();
        }

        private void ShowCurrentPage()
        {
            var page = Pages[ViewModelLocator.MainWinVM.CurrentPage];
            if (mainFrame.Content?.GetType().Name != page)
                mainFrame.Navigate(new Uri($"/src/op/OPPage/{page}.xaml", UriKind.Relative));
        }

        // A page's back button goes back in the frame; the current page follows (the detail page of the kind of
        // game it shows).
        private void MainFrame_Navigated(object sender, NavigationEventArgs e)
        {
            var name = e.Content?.GetType().Name;
            if (name != Pages[ViewModelLocator.MainWinVM.CurrentPage])
                ViewModelLocator.MainWinVM.CurrentPage = name == Pages[MainPage.PCGameDetailPage] && ViewModelLocator.GameDetailVM.CurrentGameInfo?.GameDevice == (int)AccDeviceType.PC
                    ? MainPage.PCGameDetailPage : Pages.First(p => p.Value == name).Key;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_QUIT_FOR_UPDATE)
            {
                handled = true;
                Close();
            }
            return IntPtr.Zero;
        }
    }
}
