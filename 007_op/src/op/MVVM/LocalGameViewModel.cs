using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using op.MVVM.Model;
using op.MVVM.Model.Enum;
using op.UI.Converter;
using opaccelerlib;
using opaccelerlib.Extension;
using opaccelerlib.NetService;
using opaccelerlib.NetService.Model;
using opaccelerlib.OpLog;
using opaccelerlib.OpLog.Model;
using Serilog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace op.MVVM
{
    /// <summary>
    /// The user's side of the games: a card click opens the game's detail page; the games played here, most recent
    /// first, the user's setting of each game and the PC download folders, kept in the settings store.
    /// </summary>
    public class LocalGameViewModel : ObservableObject
    {
        private const string InfosKey = "local_game_info", GamesKey = "local_games";
        private Dictionary<string, LocalGameInfo> m_Infos;
        private List<OPGameBaseInfo> m_Games;

        public ICommand HomePageGameCardJumpGameInfoCommand { get; }

        public List<OPGameBaseInfo> LocalGameInfoSource => m_Games ??= AppSettingViewModel.Read(GamesKey, new List<OPGameBaseInfo>());

        private Dictionary<string, LocalGameInfo> Infos => m_Infos ??= AppSettingViewModel.Read(InfosKey, new Dictionary<string, LocalGameInfo>());

        /// The setting of the game with that ID; a game not set yet gets defaults, kept from then on.
        public LocalGameInfo GetLocalGameInfo(string id)
        {
            lock (this)
            {
                if (!Infos.TryGetValue(id ?? "", out var info))
                    Infos[id ?? ""] = info = new LocalGameInfo { ID = id };
                return info;
            }
        }

        /// Stores the setting (with those of every other game).
        public void SetLocalGameConfig(LocalGameInfo info)
        {
            lock (this)
            {
                Infos[info.ID ?? ""] = info;
                OPNetGlobalSetting.MK?.Set(InfosKey, Infos.GetSerialization());
            }
        }

        /// Puts the game at that place of the played games (moving it there if it was listed) and stores the list,
        /// with the games' settings.
        public void InsertLocalGameInfo(OPGameInfo game, int index)
        {
            lock (this)
            {
                LocalGameInfoSource.RemoveAll(g => g.ID == game.ID);
                LocalGameInfoSource.Insert(Math.Min(index, LocalGameInfoSource.Count), game);
                OPNetGlobalSetting.MK?.Set(GamesKey, LocalGameInfoSource.GetSerialization());
                SetLocalGameConfig(GetLocalGameInfo(game.ID.ToString()));
            }
        }

        public LocalGameViewModel()
        {
            HomePageGameCardJumpGameInfoCommand = new RelayCommand<HomeGameInfoClickData>(HomePageGameCardJumpGameInfo);
        }

        /// <summary>
        /// Reports the click (the card's row, or the page when it has none, as the site; its row-column as the
        /// position), then shows the detail page at once while the game's detail loads.
        /// </summary>
        private async void HomePageGameCardJumpGameInfo(HomeGameInfoClickData data)
        {
            try
            {
                var game = (OPGameInfo)data.OPGameBaseInfo;
                var page = new BIPageTypeConverter().CurrentClientPageConverter(ViewModelLocator.MainWinVM.CurrentPage);
                var site = (data.ParentObject as GameTypeViewModel)?.TypeName ?? page.GetDescription();
                OPLogHelper.PostOpLog(new ClickButtonEvent(
                        new BIButtonExposeInfo(page, BIShowWindowType.无, BIControlType.游戏卡片, BIControlFunType.Jump),
                        BIAppPageLink.游戏详情页.GetDescription(),
                        BIAreaType.游戏列表.GetDescription(),
                        site,
                        $"{data.Row}-{data.Column}",
                        game.Name,
                        game.PackageName,
                        (game.GameDevice == (int)AccDeviceType.android ? BIGameTerminal.Android : BIGameTerminal.PC).GetDescription(),
                        (game.Inland == 0 ? BIArea.国外 : BIArea.国内).GetDescription(),
                        "",
                        game.ID),
                    ViewModelLocator.UserInfoVM.UserInfo);

                var detail = ViewModelLocator.GameDetailVM.SetCurrentGameInfo(game, site);
                ViewModelLocator.MainWinVM.CurrentPage = game.GameDevice == (int)AccDeviceType.android ? MainPage.GameDetailPage : MainPage.PCGameDetailPage;
                await detail;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(HomePageGameCardJumpGameInfo));
            }
        }

        public void GameInfoChanged(string propertyName) => OnPropertyChanged(propertyName);

        public string GetPcGameDownloadPathConfig() => OPNetGlobalSetting.MK?.GetStringOrDefault(LocalSettingEnum.pc_game_download_path.GetDescription(), "");

        public void SetPcGameDownloadPathConfig(string path) => OPNetGlobalSetting.MK?.Set(LocalSettingEnum.pc_game_download_path.GetDescription(), path);

        public string GetPcPlatDownloadPathConfig() => OPNetGlobalSetting.MK?.GetStringOrDefault(LocalSettingEnum.pc_plat_download_path.GetDescription(), "");

        public void SetPcPlatDownloadPathConfig(string path) => OPNetGlobalSetting.MK?.Set(LocalSettingEnum.pc_plat_download_path.GetDescription(), path);
    }
}
