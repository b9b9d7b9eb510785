using CommunityToolkit.Mvvm.Input;
using op.MVVM.Model;
using op.MVVM.Model.Enum;
using op.UI.Converter;
using opaccelerlib.Extension;
using opaccelerlib.NetService.Model;
using opaccelerlib.OpLog;
using opaccelerlib.OpLog.Model;
using Serilog;
using System;
using System.Windows.Input;

namespace op.MVVM
{
    /// <summary>
    /// The user's side of the game cards: a card click opens the game's detail page.
    /// </summary>
    public class LocalGameViewModel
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
    }
}
