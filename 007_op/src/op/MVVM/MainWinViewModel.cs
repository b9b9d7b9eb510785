using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using op.MVVM.Model.Enum;
using System.Windows.Input;

namespace op.MVVM
{
    /// <summary>
    /// The main window's page: MainWindow shows whatever CurrentPage names.
    /// </summary>
    public class MainWinViewModel : ObservableObject
    {
        private MainPage _CurrentPage = MainPage.PCGamePage;

        public MainPage CurrentPage
        {
            get => _CurrentPage;
            set => SetProperty(ref _CurrentPage, value, nameof(CurrentPage));
        }

        /// <summary>
        /// The menu's buttons, with the page as parameter.
        /// </summary>
        public ICommand MainPageJumpCommand { get; }

        public MainWinViewModel()
        {
            MainPageJumpCommand = new RelayCommand<MainPage>(page => CurrentPage = page);
        }

        /// <summary>
        /// Shows the page; with detail, the game detail page of that page's kind of game (Android or PC).
        /// </summary>
        public void MainPageJump(MainPage page, bool detail = false)
        {
            CurrentPage = !detail ? page : page == MainPage.AndroidGamePage ? MainPage.GameDetailPage : MainPage.PCGameDetailPage;
        }
    }
}
