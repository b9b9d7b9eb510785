using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using op.MVVM.Model;
using op.MVVM.Model.Enum;
using op.OPWIN;
using op.UI.Converter;
using opaccelerlib;
using opaccelerlib.NetService;
using opaccelerlib.NetService.Model;
using opaccelerlib.OpLog.Model;
using System.Collections.Generic;
using System.Diagnostics;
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
            set
            {
                SetProperty(ref _CurrentGameInfo, value, nameof(CurrentGameInfo));
                OnPropertyChanged(nameof(ShowsAccGame));
            }
        }

        /// <summary>
        /// Whether the page shows the game under acceleration: only there the acceleration panel shows.
        /// </summary>
        public bool ShowsAccGame => CurrentGameInfo != null && CurrentGameInfo.ID == ViewModelLocator.AccServiceVM.CurrentAccGame?.ID;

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

        public ICommand ThumbnailPageDownCommand { get; }
        public ICommand ThumbnailPageUpCommand { get; }
        public ICommand PCGameDownloadChoiceCommand { get; }

        /// <summary>
        /// The accelerate button: a PC game starts at once, an Android game gets its node picked first (or, putting its
        /// history node first, starts on its kept node).
        /// </summary>
        public ICommand GameAccCommand { get; }

        /// <summary>
        /// Opens the node window of the page's game: "android" lists its node groups, "pc" its areas and their nodes
        /// (the accelerate button starts a PC game on the node chosen for it; this picks one by hand).
        /// </summary>
        public ICommand SelectGameAreaNodeCommand { get; }

        /// <summary>
        /// How the acceleration about to start was asked for, for its BI events.
        /// </summary>
        public BIContextEntity CurrentAccBIContext { get; set; }

        /// <summary>
        /// The game the detail page shows.
        /// </summary>
        public OPGameInfo LastGameInfo => CurrentGameInfo;

        public LocalGameInfo LocalGameInfo => ViewModelLocator.LocalGameVM.GetLocalGameInfo(CurrentGameInfo?.ID.ToString());

        /// <summary>
        /// Whether the page's Android game is installed in the VM.
        /// </summary>
        public bool AndroidGameExist => ViewModelLocator.AivmVM.AppExists(CurrentGameInfo?.PackageName);

        public GameDetailViewModel()
        {
            ThumbnailPageDownCommand = new RelayCommand(() => MoveThumbnailPage(ThumbnailPageSize));
            ThumbnailPageUpCommand = new RelayCommand(() => MoveThumbnailPage(-ThumbnailPageSize));
            PCGameDownloadChoiceCommand = new RelayCommand(PCGameDownloadChoice);
            GameAccCommand = new RelayCommand(GameAcc);
            SelectGameAreaNodeCommand = new RelayCommand<string>(SelectGameAreaNode);
        }

        private async void GameAcc()
        {
            CurrentAccBIContext = new BIContextEntity
            {
                AreaType = BIAreaType.游戏详情页,
                StartActionType = BIStartActionType.手动加速,
                ExposeString = ExposeSite,
                ControlType = BIControlType.加速按钮,
                CurrentAppPage = new BIPageTypeConverter().CurrentClientPageConverter(ViewModelLocator.MainWinVM.CurrentPage)
            };
            // An Android game putting its history node first, with one kept, starts on it without the node window.
            var android = CurrentGameInfo?.GameDevice != (int)AccDeviceType.PC;
            if (android && !(LocalGameInfo.PriorityHistoryNode && ViewModelLocator.GameNodeVM.GetOPGameLastNode(CurrentGameInfo) != null))
            {
                SelectGameAreaNode("android");
                return;
            }
            if (ViewModelLocator.AccServiceVM.GameAccStatus == AccStatus.RUNNING)
            {
                if (await ViewModelLocator.MsgVM.ShowMsgWinAsync("游戏加速中切换游戏加速可能导致当前游戏断线") == MessageBoxResult.Cancel) return;
                ViewModelLocator.AccServiceVM.Stop(android);
            }
            if (android)
                await AndroidGameRun(CurrentGameInfo, false);
            else
                ViewModelLocator.AccServiceVM.Start(CurrentGameInfo, AccDeviceType.pc);
        }

        private void SelectGameAreaNode(string device)
        {
            if (CurrentGameInfo == null)
                return;
            var vm = new OPGameNodeSelectViewModel { ExposeSite = ExposeSite, Device = device };
            var win = new OPGameNodeSelectWindow { DataContext = vm, Owner = MainWindow.Instance };
            win.Loaded += (s, e) => vm.WinLoadedCommand.Execute(null);
            WindowManagementHelper.AddWin(win, WindowsResources.OPGameNodeSelectWin);
            win.ShowDialog();
        }

        /// <summary>
        /// Accelerates the Android game through the node (with its download and login nodes) and starts the game in
        /// the VM once accelerated; a re-acceleration leaves the running game as it is.
        /// </summary>
        public Task AndroidGameRun(OPGameInfo game, bool isReAcc, GameNodeInfo node = null, GameNodeInfo dlNode = null, GameNodeInfo siNode = null)
        {
            ViewModelLocator.AccServiceVM.OPStart(game, !isReAcc, node, dlNode, siNode, ok =>
            {
                if (ok) _ = ViewModelLocator.AivmVM.StartApp(game.PackageName);
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Starts the page's Android game in the VM without acceleration; a re-acceleration starts it anew.
        /// </summary>
        public async Task OnlyRunGame(bool isReAcc)
        {
            var pkg = CurrentGameInfo?.PackageName;
            if (isReAcc)
                ViewModelLocator.AivmVM.StopApp(pkg);
            await ViewModelLocator.AivmVM.StartApp(pkg);
        }

        /// <summary>
        /// Tells what shows the named property that it changed (the dialog's choices change the game's state).
        /// </summary>
        public void LastGameInfoChanged(string propertyName) => OnPropertyChanged(propertyName);

        /// <summary>
        /// Starts the current PC game from its run path as Windows starts that file; without one, opens the dialog
        /// that gets the game (download, launcher or the game's own path), over the main window, with the game's
        /// launchers to choose from, found installed or not first; its close updates the button text.
        /// </summary>
        private async void PCGameDownloadChoice()
        {
            if (!string.IsNullOrWhiteSpace(LocalGameInfo.Path))
            {
                Process.Start(new ProcessStartInfo(LocalGameInfo.Path) { UseShellExecute = true });
                return;
            }
            ViewModelLocator.PCGameDownloadChoiceVM.PlatformLists = CurrentGameInfo?.PlatformList ?? new List<OPGamePlatformInfo>();
            await CommonHelper.Instance.IsInstallPcPlat();
            var win = new PCGameDownloadChoiceWindow { Owner = Application.Current.MainWindow };
            WindowManagementHelper.AddWin(win, WindowsResources.PCGameDownloadChoiceWin);
            win.ShowDialog();
            UpdateStartGameText();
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
            UpdateStartGameText();
            m_ThumbnailIndex = 0;
            UpdateThumbnailPage();
            CurrentThumbnail = game.Thumbnails?.FirstOrDefault();
        }

        private void UpdateStartGameText()
        {
            var local = LocalGameInfo;
            StartGameText = !string.IsNullOrWhiteSpace(local.Path) || local.RunPlat != PlatTypeEnum.None ? "启动游戏" : "获取游戏";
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
