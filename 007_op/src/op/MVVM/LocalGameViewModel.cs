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
    /// The user's side of the game cards: a card click opens the game's detail page. Also the user's games (those
    /// given a way to start), each game's choice and the PC download folders, the last two in the settings store.
    /// </summary>
    public class LocalGameViewModel : ObservableObject
    {
        public ICommand HomePageGameCardJumpGameInfoCommand { get; }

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
                        (game.GameDevice == 1 ? BIGameTerminal.Android : BIGameTerminal.PC).GetDescription(),
                        (game.Inland == 0 ? BIArea.国外 : BIArea.国内).GetDescription(),
                        "",
                        game.ID),
                    ViewModelLocator.UserInfoVM.UserInfo);

                var detail = ViewModelLocator.GameDetailVM.SetCurrentGameInfo(game, site);
                ViewModelLocator.MainWinVM.CurrentPage = game.GameDevice == 1 ? MainPage.GameDetailPage : MainPage.PCGameDetailPage;
                await detail;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(HomePageGameCardJumpGameInfo));
            }
        }

        public List<OPGameBaseInfo> LocalGameInfoSource { get; } = new List<OPGameBaseInfo>();

        /// <summary>
        /// Puts the game at index in the user's games (moving it when it is there); call GameInfoChanged after.
        /// </summary>
        public void InsertLocalGameInfo(OPGameInfo game, int index)
        {
            if (game == null)
                return;
            LocalGameInfoSource.RemoveAll(g => g.ID == game.ID);
            LocalGameInfoSource.Insert(index, game);
        }

        public void GameInfoChanged(string propertyName) => OnPropertyChanged(propertyName);

        /// <summary>
        /// The saved choice of the game with this ID, or an empty one.
        /// </summary>
        public LocalGameInfo GetLocalGameInfo(string id)
        {
            var json = OPNetGlobalSetting.MK?.GetStringOrDefault(LocalSettingEnum.local_game_config.GetDescription() + id, null);
            return json == null ? new LocalGameInfo { ID = id } : SerializationHelper.ScriptDeserialize<LocalGameInfo>(json);
        }

        public void SetLocalGameConfig(LocalGameInfo info)
        {
            OPNetGlobalSetting.MK?.Set(LocalSettingEnum.local_game_config.GetDescription() + info.ID, SerializationHelper.GetSerialization(info, Formatting.None));
        }

        public string GetPcGameDownloadPathConfig() => OPNetGlobalSetting.MK?.GetStringOrDefault(LocalSettingEnum.pc_game_download_path.GetDescription(), "");

        public void SetPcGameDownloadPathConfig(string path) => OPNetGlobalSetting.MK?.Set(LocalSettingEnum.pc_game_download_path.GetDescription(), path);

        public string GetPcPlatDownloadPathConfig() => OPNetGlobalSetting.MK?.GetStringOrDefault(LocalSettingEnum.pc_plat_download_path.GetDescription(), "");

        public void SetPcPlatDownloadPathConfig(string path) => OPNetGlobalSetting.MK?.Set(LocalSettingEnum.pc_plat_download_path.GetDescription(), path);
    }
}
