using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using op.MVVM.Model.Enum;
using op.OPWIN;
using opaccelerlib;
using opaccelerlib.NetService;
using opaccelerlib.NetService.Model;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace op.MVVM
{
    /// <summary>
    /// The game of the detail page and its screenshots, shown ThumbnailPageSize at a time.
    /// </summary>
    public class GameDetailViewModel : ObservableObject
    {
        private const int ThumbnailPageSize = 4;
        private int m_ThumbnailIndex;

        private OPGameInfo _CurrentGameInfo;

        public OPGameInfo CurrentGameInfo
        {
            get => _CurrentGameInfo;
            set => SetProperty(ref _CurrentGameInfo, value, nameof(CurrentGameInfo));
        }

        /// <summary>
        /// Where the current game was opened from, for the BI events of what follows on it.
        /// </summary>
        public string ExposeSite { get; private set; }

        private List<string> _ThumbnailPage;

        public List<string> ThumbnailPage
        {
            get => _ThumbnailPage;
            set => SetProperty(ref _ThumbnailPage, value, nameof(ThumbnailPage));
        }

        /// <summary>
        /// The screenshot shown large; the page's list selects it.
        /// </summary>
        private string _CurrentThumbnail;

        public string CurrentThumbnail
        {
            get => _CurrentThumbnail;
            set => SetProperty(ref _CurrentThumbnail, value, nameof(CurrentThumbnail));
        }

        private string _StartGameText;

        /// <summary>
        /// The PC game's start button: 启动游戏 once the game has a path or launcher, else 获取游戏.
        /// </summary>
        public string StartGameText
        {
            get => _StartGameText;
            set => SetProperty(ref _StartGameText, value, nameof(StartGameText));
        }

        public ICommand ThumbnailPageDwnCommand { get; }
        public ICommand ThumbnailPageUpCommand { get; }
        public ICommand PCGameDownloadChoiceCommand { get; }

        public GameDetailViewModel()
        {
            ThumbnailPageDwnCommand = new RelayCommand(() => MoveThumbnailPage(ThumbnailPageSize));
            ThumbnailPageUpCommand = new RelayCommand(() => MoveThumbnailPage(-ThumbnailPageSize));
            PCGameDownloadChoiceCommand = new RelayCommand(PCGameDownloadChoice);
        }

        /// <summary>
        /// Tells what shows the named property that it changed (the dialog's choices change the game's state).
        /// </summary>
        public void LastGameInfoChanged(string propertyName) => OnPropertyChanged(propertyName);

        /// <summary>
        /// Opens the dialog that gets the current PC game (download, launcher or the game's own path), over the
        /// main window, with the game's launchers to choose from.
        /// </summary>
        private void PCGameDownloadChoice()
        {
            ViewModelLocator.PCGameDownloadChoiceVM.PlatformLists = CurrentGameInfo?.PlatformList ?? new List<OPGamePlatformInfo>();
            var win = new PCGameDownloadChoiceWindow { Owner = Application.Current.MainWindow };
            WindowManagementHelper.AddWin(win, WindowsResources.PCGameDownloadChoiceWin);
            win.ShowDialog();
        }

        /// <summary>
        /// Shows the game at once, then its detail from the API server when that arrives (unless another game
        /// was set meanwhile). The node window lists the nodes of this game.
        /// </summary>
        public async Task SetCurrentGameInfo(OPGameInfo game, string exposeSite)
        {
            ExposeSite = exposeSite;
            ShowGame(game);
            var detail = await Task.Run(() =>
            {
                var req = new NetGameDetail(game.ID);
                req.Fire();
                return req.GameInfo;
            });
            if (detail != null && CurrentGameInfo == game)
                ShowGame(detail);
        }

        private void ShowGame(OPGameInfo game)
        {
            ViewModelLocator.GameNodeVM.CurrentGameInfo = game;
            CurrentGameInfo = game;
            var local = ViewModelLocator.LocalGameVM.GetLocalGameInfo(game.ID.ToString());
            StartGameText = !string.IsNullOrWhiteSpace(local.Path) || local.RunPlat != PlatTypeEnum.None ? "启动游戏" : "获取游戏";
            m_ThumbnailIndex = 0;
            UpdateThumbnailPage();
            CurrentThumbnail = game.Thumbnails?.FirstOrDefault();
        }

        /// <summary>
        /// Moves to the next or previous page of screenshots; nothing past either end.
        /// </summary>
        private void MoveThumbnailPage(int step)
        {
            var index = m_ThumbnailIndex + step;
            if (index < 0 || index >= (CurrentGameInfo?.Thumbnails?.Count ?? 0))
                return;
            m_ThumbnailIndex = index;
            UpdateThumbnailPage();
        }

        private void UpdateThumbnailPage()
        {
            ThumbnailPage = CurrentGameInfo?.Thumbnails?.Skip(m_ThumbnailIndex).Take(ThumbnailPageSize).ToList();
        }
    }
}
