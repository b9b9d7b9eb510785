using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using op.Extension;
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
    /// The search page: the library's games (both devices) whose name contains the text, in any case.
    /// </summary>
    public class GameSearchViewModel : ObservableObject
    {
        private CancellationTokenSource m_Search;

        private string _SearchText;

        public string SearchText
        {
            get => _SearchText;
            set => SetProperty(ref _SearchText, value, nameof(SearchText));
        }

        public ObservableCollection<OPGameInfo> SearchResults { get; } = new ObservableCollection<OPGameInfo>();

        public ICommand SearchCommand { get; }

        /// <summary>
        /// Drops the results and any search still under way when the page is left.
        /// </summary>
        public ICommand OPPageUnloadedCommand { get; }

        public GameSearchViewModel()
        {
            SearchCommand = new RelayCommand(Search);
            OPPageUnloadedCommand = new RelayCommand(OPPageUnloaded);
        }

        /// <summary>
        /// A newer search replaces an older one still waiting for the server.
        /// </summary>
        private async void Search()
        {
            m_Search?.Cancel();
            var search = m_Search = new CancellationTokenSource();
            var text = SearchText;
            var req = new NetGameList(null);
            await Task.Run(req.Fire);
            if (search.IsCancellationRequested)
                return;
            SearchResults.Clear();
            foreach (var game in req.Games?.Where(g => g.Name.ContainsEx(text)) ?? Enumerable.Empty<OPGameInfo>())
                SearchResults.Add(game);
        }

        private void OPPageUnloaded()
        {
            m_Search?.Cancel();
            SearchResults.Clear();
        }
    }
}
