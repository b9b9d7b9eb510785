using CommunityToolkit.Mvvm.Input;
using op.UI.CustomControl;
using opaccelerlib.NetService.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace op.MVVM
{
    /// <summary>
    /// One category row of a game library: its name and games, shown in an AutoPaging strip.
    /// </summary>
    public class GameTypeViewModel
    {
        public string TypeName { get; }
        public ObservableCollection<OPGameInfo> Games { get; }

        /// <summary>
        /// Run by the row's strip when it gets its games: the strip then shows its page buttons.
        /// </summary>
        public ICommand GamePanelSourceChangedCommand { get; }

        public GameTypeViewModel(string typeName, IEnumerable<OPGameInfo> games)
        {
            TypeName = typeName;
            Games = new ObservableCollection<OPGameInfo>(games);
            GamePanelSourceChangedCommand = new RelayCommand<AutoPaging>(panel => panel.PageButtonVisibility = Visibility.Visible);
        }
    }
}
