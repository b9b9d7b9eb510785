using CommunityToolkit.Mvvm.Input;
using opaccelerlib.NetService;
using opaccelerlib.NetService.Model;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace op.MVVM
{
    /// <summary>
    /// A game library page: the games of one device from the API server, whole (Games) and by category
    /// (GameTypes). Each page makes its own in its markup, setting GameDevice, which loads the games.
    /// </summary>
    public class OPGameLibViewModel
    {
        private int m_GameDevice;
        private CancellationTokenSource m_Load;

        public ObservableCollection<OPGameInfo> Games { get; } = new ObservableCollection<OPGameInfo>();
        public ObservableCollection<GameTypeViewModel> GameTypes { get; } = new ObservableCollection<GameTypeViewModel>();

        /// <summary>
        /// Drops the games and any load still under way when the page is left, so its cards and images can go.
        /// </summary>
        public ICommand OPPageUnloadedCommand { get; }

        /// <summary>
        /// 0 for PC games, 1 for Android games.
        /// </summary>
        public int GameDevice
        {
            get => m_GameDevice;
            set
            {
                m_GameDevice = value;
                LoadGames();
            }
        }

        public OPGameLibViewModel()
        {
            OPPageUnloadedCommand = new RelayCommand(OPPageUnloaded);
        }

        private async void LoadGames()
        {
            m_Load?.Cancel();
            var load = m_Load = new CancellationTokenSource();
            var req = new NetGameList(m_GameDevice);
            await Task.Run(req.Fire);
            if (load.IsCancellationRequested || req.Games == null)
                return;
            Games.Clear();
            GameTypes.Clear();
            foreach (var game in req.Games)
                Games.Add(game);
            foreach (var type in req.Games.GroupBy(g => g.GameType))
                GameTypes.Add(new GameTypeViewModel(type.Key, type));
        }

        private void OPPageUnloaded()
        {
            m_Load?.Cancel();
            Games.Clear();
            GameTypes.Clear();
        }
    }
}
