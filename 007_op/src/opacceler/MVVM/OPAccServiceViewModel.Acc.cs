/*
 * Runs one acceleration start, from the user check through to a running tunnel. It checks
 * real-name status, refreshes the game's details, picks an acceleration mode and a node, and finds
 * the gateway toward that node. It then starts a NetFilter or WebHook service, writes hosts
 * entries, and arms timers that show elapsed time, measure node delay and reload speed limits.
 * Each step reads the shared view-model properties that the steps before it set: CurrentAccGame,
 * CurrentNodeInfo, CurrentAccMode, the DL and SN nodes, CurrentProgress and GameAccStatus. A
 * failure branch builds an AppErrInfo, hands it to StopAcc or Breaker and returns. Most failure
 * branches also post a GameStartEvent marked AccFailed, and anything thrown lands in the outer
 * catch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using op.AcceleService;
using op.AcceleService.Event;
using op.AcceleService.Model;
using op.Extension;
using op;
using op.MVVM;
using op.MVVM.Model;
using op.MVVM.Model.Enum;
using opaccelerlib;
using opaccelerlib.DnsProxy.Model;
using opaccelerlib.Extension;
using opaccelerlib.HostFileEditor;
using opaccelerlib.NetService;
using opaccelerlib.NetService.Model;
using opaccelerlib.OpLog;
using opaccelerlib.OpLog.Model;
using op.Views.Acc;
using Serilog;
using Timer = System.Timers.Timer;

namespace opacceler.MVVM;

public partial class OPAccServiceViewModel
{
    /// <summary>
    /// Runs the start sequence to its end on the calling thread (a worker: Start and Breaker call it).
    /// </summary>
    private void StartAccService() => AccStartV2().GetAwaiter().GetResult();

    /// <summary>
    /// The major node that an Android start chose, which the game keeps as its last node once it runs.
    /// </summary>
    private OPHistoryNodeInfo _accOPNode;

    /// <summary>
    /// Reports its outcome only through shared state, SendMsg progress messages, BI events and
    /// AccEndEvent; the returned Task carries no result. StartAccService blocks a worker on it, so
    /// the sleeps and synchronous network calls below hold that worker rather than the UI. Progress
    /// climbs through 15, 20, 30, 40, 50, 60 and 70, and reaches 100 only on success.
    /// </summary>
    public async Task AccStartV2()
    {
        // The whole sequence sits in one try, so an exception from any step is handled by the
        // catch at the end: the exception is logged, the status is set to Error and StopAcc runs
        // with an empty AppErrInfo.
        try
        {
            // Placeholder only; each failure branch below replaces it with a typed error before
            // passing it to StopAcc or Breaker.
            var errinfo = new AppErrInfo();

            // The BI context is read once here, and every event posted later in this run reuses
            // these values.
            var currentAccBIContext = ViewModelLocator.GameDetailVM.CurrentAccBIContext;
            var biControlType = ViewModelLocator.GameDetailVM.CurrentAccBIContext.ControlType;
            // PC games always report the GameGfx page; other devices report whatever page the
            // context says the start came from.
            var biAppPage = CurrentAccGame?.GameDevice == (int)AccDeviceType.PC
                ? BIAppPage.GameGfx
                : ViewModelLocator.GameDetailVM.CurrentAccBIContext.CurrentAppPage;
            // PC games report the cloud area type, and other devices take the context's area type;
            // the BI terminal field below is derived separately from GameDevice.
            var biAreaType = CurrentAccGame?.GameDevice == (int)AccDeviceType.PC ? BIAreaType.cloud : ViewModelLocator.GameDetailVM.CurrentAccBIContext.AreaType;
            // When ExposeString is blank, the enum description of ExposeSite is used. When
            // ExposeString is null, the null-conditional call yields null, the comparison with
            // true fails, and the result is that null ExposeString rather than the ExposeSite
            // text.
            var biExposeSite = ViewModelLocator.GameDetailVM.CurrentAccBIContext?.ExposeString?.IsNullOrWhiteSpace() == true
                ? ViewModelLocator.GameDetailVM.CurrentAccBIContext.ExposeSite.GetDescription()
                : ViewModelLocator.GameDetailVM.CurrentAccBIContext.ExposeString;
            ;

            // This check runs before any network or driver work, so an unverified user never
            // reaches node selection. The message text decides the dialog type that the BI event
            // names (login for the not-logged-in message, OK-style for any other); the sign-in's
            // login window is not in this client, so the OK-style message window tells either.
            if (!ViewModelLocator.UserInfoVM.CheckUserRealAuth(out var msg))
            {
                // Exactly one message text maps to the login dialog type; every other text is
                // recorded as the OK-style dialog.
                var show_type = msg == "用户未登录" ? BIShowWindowType.Login : BIShowWindowType.OKS;
                // The task is discarded, so the start does not wait for the user to close the
                // window before recording the failure and stopping.
                _ = ViewModelLocator.MsgVM.ShowMsgWinAsync(msg, showCancel: false);
                // CurrentAccGame is preferred, and GameDetailVM.CurrentGameInfo is the fallback
                // when no game is set yet. When both are null, no click event is posted, but the
                // stop below still runs.
                if (CurrentAccGame != null)
                {
                    // Inland 0 counts as domestic; any other value, including 2, is reported as
                    // abroad.
                    var inTerritory = CurrentAccGame.Inland == 0
                        ? BIArea.domestic.GetDescription()
                        : BIArea.GOABROAD.GetDescription();
                    // Only GameDevice equal to the PC value reports the win terminal; every other
                    // device reports cloud.
                    var terminal = CurrentAccGame.GameDevice == (int)AccDeviceType.PC ? BIGameTerminal.win : BIGameTerminal.cloud;

                    // Records the dialog as a button-click BI event. The empty setting array means
                    // no app-setting types are attached.
                    OPLogHelper.PostOpLog(new ClickButtonEvent(
                            new BIButtonExposeInfo(biAppPage, show_type,
                                biControlType, BIControlFunType.ShowWindow),
                            BIAppPageLink.GameStartPlugin.GetDescription(), biAreaType.GetDescription(), "",
                            CurrentAccGame.ExposeSort, CurrentAccGame.Name, CurrentAccGame.PackageName,
                            terminal.GetDescription(), inTerritory, "", CurrentAccGame.ID,
                            new BIAppSettingConfigType[] { }
                        ), ViewModelLocator.UserInfoVM?.UserInfo);
                }
                else if (ViewModelLocator.GameDetailVM.CurrentGameInfo != null)
                {
                    var inTerritory = ViewModelLocator.GameDetailVM.CurrentGameInfo.Inland == 0
                        ? BIArea.domestic.GetDescription()
                        : BIArea.GOABROAD.GetDescription();
                    var terminal = ViewModelLocator.GameDetailVM.CurrentGameInfo.GameDevice == (int)AccDeviceType.PC ? BIGameTerminal.win : BIGameTerminal.cloud;

                    OPLogHelper.PostOpLog(new ClickButtonEvent(
                            new BIButtonExposeInfo(biAppPage, show_type,
                                biControlType, BIControlFunType.ShowWindow),
                            BIAppPageLink.GameStartPlugin.GetDescription(), biAreaType.GetDescription(), "",
                            ViewModelLocator.GameDetailVM.CurrentGameInfo.ExposeSort,
                            ViewModelLocator.GameDetailVM.CurrentGameInfo.Name,
                            ViewModelLocator.GameDetailVM.CurrentGameInfo.PackageName,
                            terminal.GetDescription(), inTerritory, "",
                            ViewModelLocator.GameDetailVM.CurrentGameInfo.ID,
                            new BIAppSettingConfigType[] { }
                        ), ViewModelLocator.UserInfoVM?.UserInfo);
                }

                // The status becomes Error before StopAcc is called. Unlike most later branches,
                // this call omits the trailing true argument.
                GameAccStatus = AccStatus.Error;
                errinfo = new AppErrInfo
                {
                    ErrType = AppErrType.NoRealName,
                    ErrMsg = "用户未实名"
                };
                // The NoRealName error is what StopAcc receives; the msg text shown to the user is
                // sent separately in the GameStartEvent below.
                StopAcc(CurrentAccGame, CurrentNodeInfo, CurrentAccArea, errinfo);

                if (CurrentAccGame != null)
                {
                    var inTerritory = CurrentAccGame.Inland == 0
                        ? BIArea.domestic.GetDescription()
                        : BIArea.GOABROAD.GetDescription();
                    var terminal = CurrentAccGame.GameDevice == (int)AccDeviceType.PC ? BIGameTerminal.win : BIGameTerminal.cloud;
                    // GetLocalGameInfo is keyed by the game ID as a string; its Path is read
                    // directly to decide whether the game is installed locally.
                    var game = ViewModelLocator.LocalGameVM.GetLocalGameInfo(CurrentAccGame.ID.ToString());
                    var exists = !game.Path.IsNullOrWhiteSpace();
                    // For PC games, the local record's path wins; otherwise the path comes from
                    // GameInfoExtension.GetGamePath. Non-PC games report an empty directory.
                    var gameDir = CurrentAccGame.GameDevice == (int)AccDeviceType.PC
                        ? (exists ? game.Path : op.Extension.GameInfoExtension.GetGamePath(CurrentAccGame))
                        : "";
                    // Gives "是" only for a PC game with a non-blank local path. Because exists
                    // already implies a non-blank gameDir, the second test never changes the
                    // result.
                    var isDlGame = CurrentAccGame.GameDevice == (int)AccDeviceType.PC ? (exists && !string.IsNullOrWhiteSpace(gameDir) ? "是" : "否") : "否";
                    // For PC games, this flag is the inverse of isDlGame; for other devices both
                    // flags are "否". Example: a PC game with a local path gives isDlGame "是" and
                    // isPackageExistsGame "否".
                    var isPackageExistsGame = (CurrentAccGame.GameDevice == (int)AccDeviceType.PC ? (isDlGame == "是" ? "否" : "是") : "否");
                    // Membership is decided by PackageName alone, so two entries sharing a package
                    // name count as the same game.
                    var isInSpeedGameList = ViewModelLocator.LocalGameVM.LocalGameInfoSource
                        .Any(t => t.PackageName == CurrentAccGame.PackageName)
                        ? BIIsResultNull.Exist
                        : BIIsResultNull.NotExist;

                    // The failure event carries the check's message as its reason, three "0"
                    // fields, and the node IP. That IP is null when no node has been chosen yet.
                    OPLogHelper.PostOpLog(new GameStartEvent(
                        new BIGameStartImportInfo(currentAccBIContext.StartActionType,
                            currentAccBIContext.CurrentAppPage, biExposeSite),
                        biAppPage.GetDescription(), biAreaType.GetDescription(), biExposeSite,
                        CurrentAccGame.ExposeSort, gameDir, isDlGame, isPackageExistsGame,
                        isInSpeedGameList.GetDescription(), BIStartStatus.AccFailed.GetDescription(),
                        msg, CurrentAccGame.Name,
                        CurrentAccGame.PackageName,
                        terminal.GetDescription(), inTerritory,
                        "", CurrentAccGame.ID, "0", "0", "0",
                        CurrentNodeInfo?.IP, ""
                    ), ViewModelLocator.UserInfoVM?.UserInfo);
                }
                else if (ViewModelLocator.GameDetailVM.CurrentGameInfo != null)
                {
                    var inTerritory = ViewModelLocator.GameDetailVM.CurrentGameInfo.Inland == 0
                        ? BIArea.domestic.GetDescription()
                        : BIArea.GOABROAD.GetDescription();
                    var terminal = ViewModelLocator.GameDetailVM.CurrentGameInfo.GameDevice == (int)AccDeviceType.PC ? BIGameTerminal.win : BIGameTerminal.cloud;
                    var game = ViewModelLocator.LocalGameVM.GetLocalGameInfo(ViewModelLocator.GameDetailVM.CurrentGameInfo.ID.ToString());
                    var exists = !game.Path.IsNullOrWhiteSpace();
                    var gameDir = ViewModelLocator.GameDetailVM.CurrentGameInfo.GameDevice == (int)AccDeviceType.PC
                        ? (exists ? game.Path : op.Extension.GameInfoExtension.GetGamePath(ViewModelLocator.GameDetailVM.CurrentGameInfo))
                        : "";
                    var isDlGame = ViewModelLocator.GameDetailVM.CurrentGameInfo.GameDevice == (int)AccDeviceType.PC ? (exists && !string.IsNullOrWhiteSpace(gameDir) ? "是" : "否") : "否";
                    var isPackageExistsGame = (ViewModelLocator.GameDetailVM.CurrentGameInfo.GameDevice == (int)AccDeviceType.PC ? (isDlGame == "是" ? "否" : "是") : "否");
                    var isInSpeedGameList = ViewModelLocator.LocalGameVM.LocalGameInfoSource
                        .Any(t => t.PackageName == ViewModelLocator.GameDetailVM.CurrentGameInfo.PackageName)
                        ? BIIsResultNull.Exist
                        : BIIsResultNull.NotExist;

                    OPLogHelper.PostOpLog(new GameStartEvent(
                        new BIGameStartImportInfo(currentAccBIContext.StartActionType,
                            currentAccBIContext.CurrentAppPage, biExposeSite),
                        biAppPage.GetDescription(), biAreaType.GetDescription(), biExposeSite,
                        ViewModelLocator.GameDetailVM.CurrentGameInfo.ExposeSort, gameDir, isDlGame, isPackageExistsGame,
                        isInSpeedGameList.GetDescription(), BIStartStatus.AccFailed.GetDescription(),
                        msg, ViewModelLocator.GameDetailVM.CurrentGameInfo.Name,
                        ViewModelLocator.GameDetailVM.CurrentGameInfo.PackageName,
                        terminal.GetDescription(), inTerritory, "",
                        ViewModelLocator.GameDetailVM.CurrentGameInfo.ID,
                        "0", "0", "0",
                        CurrentNodeInfo?.IP, ""
                    ), ViewModelLocator.UserInfoVM?.UserInfo);
                }

                // Ends the start here; no node, gateway or driver work has been done at this
                // point.
                return;
            }

            // First progress step, sent before the game-detail refresh so the UI shows activity
            // during that network call.
            CurrentProgress = 15;
            SendMsg(new(CurrentAccGame, CurrentNodeInfo, "正在获取游戏详情...", GameAccStatus,
                CurrentProgress));

            //检查并刷新游戏信息
            if (CheckGameInfo && !RefreshGameInfo(out int code))
            {
                // RefreshGameInfo reports code 3 for a game that is delisted or not found. This is
                // the only code that is handled apart from the mode check below.
                if (code == 3)
                {
                    GameAccStatus = AccStatus.Error;
                    Log.Information("game not found");
                    SendMsg(new(CurrentAccGame, CurrentNodeInfo, "抱歉该游戏已下架.", GameAccStatus, 0));
                    errinfo = new AppErrInfo
                    {
                        ErrType = AppErrType.NotFoundGameInfo,
                        ErrMsg = "游戏下架或未找到该游戏信息"
                    };
                    // Here StopAcc receives true, as in most later stop paths.
                    StopAcc(CurrentAccGame, CurrentNodeInfo, CurrentAccArea, errinfo, true);
                    // The same fallback as the real-name branch: the detail page's game is used
                    // when no acceleration game is set.
                    var opgame = CurrentAccGame == null
                        ? ViewModelLocator.GameDetailVM.CurrentGameInfo
                        : CurrentAccGame;

                    if (opgame != null)
                    {
                        var inTerritory = opgame.Inland == 0
                            ? BIArea.domestic.GetDescription()
                            : BIArea.GOABROAD.GetDescription();
                        var game = ViewModelLocator.LocalGameVM.GetLocalGameInfo(opgame.ID.ToString());
                        var exists = !game.Path.IsNullOrWhiteSpace();
                        var gameDir = opgame.GameDevice == (int)AccDeviceType.PC
                            ? (exists ? game.Path : op.Extension.GameInfoExtension.GetGamePath(opgame))
                            : "";
                        var isDlGame = opgame.GameDevice == (int)AccDeviceType.PC ? (exists && !string.IsNullOrWhiteSpace(gameDir) ? "是" : "否") : "否";
                        var isPackageExistsGame = (opgame.GameDevice == (int)AccDeviceType.PC ? (isDlGame == "是" ? "否" : "是") : "否");
                        var isInSpeedGameList = ViewModelLocator.LocalGameVM.LocalGameInfoSource
                            .Any(t => t.PackageName == opgame.PackageName)
                            ? BIIsResultNull.Exist
                            : BIIsResultNull.NotExist;
                        var terminal = opgame.GameDevice == (int)AccDeviceType.PC ? BIGameTerminal.win : BIGameTerminal.cloud;

                        OPLogHelper.PostOpLog(new GameStartEvent(
                            new BIGameStartImportInfo(currentAccBIContext.StartActionType,
                                currentAccBIContext.CurrentAppPage, biExposeSite),
                            biAppPage.GetDescription(), biAreaType.GetDescription(), biExposeSite,
                            opgame.ExposeSort, gameDir, isDlGame, isPackageExistsGame,
                            isInSpeedGameList.GetDescription(), BIStartStatus.AccFailed.GetDescription(),
                            "游戏下架或未找到该游戏信息", opgame.Name,
                            opgame.PackageName,
                            terminal.GetDescription(), inTerritory,
                            "", opgame.ID, "0", "0", "0",
                            CurrentNodeInfo?.IP, ""
                        ), ViewModelLocator.UserInfoVM?.UserInfo);
                    }

                    return;
                }

                // 如果未找到匹配的模式则停止加速
                if (CurrentAccMode == null)
                {
                    // Reached when the refresh failed with a code other than 3 and no acceleration
                    // mode is known, so there is nothing for Breaker to retry with.
                    GameAccStatus = AccStatus.Error;
                    SendMsg(new(CurrentAccGame, CurrentNodeInfo, "没有任何加速模式", GameAccStatus,
                        CurrentProgress));
                    errinfo = new AppErrInfo
                    {
                        ErrType = AppErrType.NotFoundAnyAccMode,
                        ErrMsg = "未获取到任何加速模式"
                    };
                    StopAcc(CurrentAccGame, CurrentNodeInfo, CurrentAccArea,
                        errinfo, true);
                    var opgame = CurrentAccGame == null
                        ? ViewModelLocator.GameDetailVM.CurrentGameInfo
                        : CurrentAccGame;

                    if (opgame != null)
                    {
                        var inTerritory = opgame.Inland == 0
                            ? BIArea.domestic.GetDescription()
                            : BIArea.GOABROAD.GetDescription();
                        var game = ViewModelLocator.LocalGameVM.GetLocalGameInfo(opgame.ID.ToString());
                        var exists = !game.Path.IsNullOrWhiteSpace();
                        var gameDir = opgame.GameDevice == (int)AccDeviceType.PC
                            ? (exists ? game.Path : op.Extension.GameInfoExtension.GetGamePath(opgame))
                            : "";
                        var isDlGame = opgame.GameDevice == (int)AccDeviceType.PC ? (exists && !string.IsNullOrWhiteSpace(gameDir) ? "是" : "否") : "否";
                        var isPackageExistsGame = (opgame.GameDevice == (int)AccDeviceType.PC ? (isDlGame == "是" ? "否" : "是") : "否");
                        var isInSpeedGameList = ViewModelLocator.LocalGameVM.LocalGameInfoSource
                            .Any(t => t.PackageName == opgame.PackageName)
                            ? BIIsResultNull.Exist
                            : BIIsResultNull.NotExist;
                        var terminal = opgame.GameDevice == (int)AccDeviceType.PC ? BIGameTerminal.win : BIGameTerminal.cloud;

                        OPLogHelper.PostOpLog(new GameStartEvent(
                            new BIGameStartImportInfo(currentAccBIContext.StartActionType,
                                currentAccBIContext.CurrentAppPage, biExposeSite),
                            biAppPage.GetDescription(), biAreaType.GetDescription(), biExposeSite,
                            opgame.ExposeSort, gameDir, isDlGame, isPackageExistsGame,
                            isInSpeedGameList.GetDescription(), BIStartStatus.AccFailed.GetDescription(),
                            "未获取到任何加速模式", opgame.Name,
                            opgame.PackageName,
                            terminal.GetDescription(), inTerritory,
                            "", opgame.ID, "0", "0", "0",
                            CurrentNodeInfo?.IP, ""
                        ), ViewModelLocator.UserInfoVM?.UserInfo);
                    }
                }
                else
                {
                    // The refresh failed but a mode is known. In that case Breaker gets the mode
                    // and the error, instead of StopAcc ending the start directly.
                    errinfo = new AppErrInfo
                    {
                        ErrType = AppErrType.NotFoundGameDetails,
                        ErrMsg = "获取游戏详情失败请重试."
                    };
                    // Breaker is the path that can call StartAccService again, so it receives the
                    // mode that the next attempt should reuse.
                    Breaker(CurrentAccMode, errinfo);

                    var opgame = CurrentAccGame == null
                        ? ViewModelLocator.GameDetailVM.CurrentGameInfo
                        : CurrentAccGame;

                    if (opgame != null)
                    {
                        var inTerritory = opgame.Inland == 0
                            ? BIArea.domestic.GetDescription()
                            : BIArea.GOABROAD.GetDescription();
                        var game = ViewModelLocator.LocalGameVM.GetLocalGameInfo(opgame.ID.ToString());
                        var exists = !game.Path.IsNullOrWhiteSpace();
                        var gameDir = opgame.GameDevice == (int)AccDeviceType.PC
                            ? (exists ? game.Path : op.Extension.GameInfoExtension.GetGamePath(opgame))
                            : "";
                        var isDlGame = opgame.GameDevice == (int)AccDeviceType.PC ? (exists && !string.IsNullOrWhiteSpace(gameDir) ? "是" : "否") : "否";
                        var isPackageExistsGame = (opgame.GameDevice == (int)AccDeviceType.PC ? (isDlGame == "是" ? "否" : "是") : "否");
                        var isInSpeedGameList = ViewModelLocator.LocalGameVM.LocalGameInfoSource
                            .Any(t => t.PackageName == opgame.PackageName)
                            ? BIIsResultNull.Exist
                            : BIIsResultNull.NotExist;
                        var terminal = opgame.GameDevice == (int)AccDeviceType.PC ? BIGameTerminal.win : BIGameTerminal.cloud;

                        OPLogHelper.PostOpLog(new GameStartEvent(
                            new BIGameStartImportInfo(currentAccBIContext.StartActionType,
                                currentAccBIContext.CurrentAppPage, biExposeSite),
                            biAppPage.GetDescription(), biAreaType.GetDescription(), biExposeSite,
                            opgame.ExposeSort, gameDir, isDlGame, isPackageExistsGame,
                            isInSpeedGameList.GetDescription(), BIStartStatus.AccFailed.GetDescription(),
                            "获取游戏详情失败请重试", opgame.Name,
                            opgame.PackageName,
                            terminal.GetDescription(), inTerritory,
                            "", opgame.ID, "0", "0", "0",
                            CurrentNodeInfo?.IP, ""
                        ), ViewModelLocator.UserInfoVM?.UserInfo);
                    }
                }

                // This return covers both the no-mode and the Breaker case, so a failed refresh
                // never reaches package or node setup.
                return;
            }

            // Package names feed the Head strings of the local proxy configs built later. PC games
            // read them from PCSpeedInfo; other devices use the game's own PackageName.
            if (CurrentAccDeviceType == AccDeviceType.pc)
            {
                // A non-blank GamePkg from the server replaces the default game package name.
                if (!string.IsNullOrWhiteSpace(CurrentAccGame.PCSpeedInfo.GamePkg))
                {
                    GameCommonPackageName = CurrentAccGame.PCSpeedInfo.GamePkg;
                    if (AppHelper.IsSuperMode)
                    {
                        Log.Logger.Information("found pc game pkg setting ->" + GameCommonPackageName);
                    }
                }
                else
                {
                    // Without a server value, the default keeps the Head string from ending up
                    // with an empty package part.
                    GameCommonPackageName = DefGameCommonPackageName;
                    Log.Logger.Information("def pc game pkg");
                }
                
                // DownPkg plays the same role for the site or download proxy. It is read only for
                // PC games.
                if (!string.IsNullOrWhiteSpace(CurrentAccGame.PCSpeedInfo.DownPkg))
                {
                    SiteCommonPackageName = CurrentAccGame.PCSpeedInfo.DownPkg;
                    if (AppHelper.IsSuperMode)
                    {
                        Log.Logger.Information("found pc site pkg setting ->" + SiteCommonPackageName);
                    }
                }
                else
                {
                    SiteCommonPackageName = DefSiteCommonPackageName;
                    Log.Logger.Information("def pc site pkg");
                }
            }
            else
            {
                // Non-PC starts set only the game package name; SiteCommonPackageName keeps
                // whatever value it already had.
                GameCommonPackageName = CurrentAccGame.PackageName;
                if (AppHelper.IsSuperMode)
                {
                    Log.Logger.Information("op game pkg setting ->" + GameCommonPackageName);
                }
            }

            // Mode selection starts here. A mode fixed by the caller, or by Breaker on a retry,
            // skips the lookup.
            CurrentProgress = 20;

            // 如果当前没有指定加速模式 则根据游戏信息的匹配模式查找最高优先级模式作为加速模式
            if (CurrentAccMode == null)
            {
                // GetAccModes filters the game's modes by device type. A null result is the only
                // case treated here as "no mode".
                var accModeList = CurrentAccGame.GetAccModes(CurrentAccDeviceType);
                if (accModeList == null)
                {
                    Log.Logger.Information("current acc game not found any acc mode");
                    GameAccStatus = AccStatus.Error;
                    SendMsg(new(CurrentAccGame, CurrentNodeInfo, "该游戏暂时不支持任何加速模式",
                        GameAccStatus,0));
                    // This error reuses the NotFoundAnyAccMode type from the refresh branch, but
                    // the message here ends with a period.
                    errinfo = new AppErrInfo
                    {
                        ErrType = AppErrType.NotFoundAnyAccMode,
                        ErrMsg = "未获取到任何加速模式."
                    };
                    StopAcc(CurrentAccGame, CurrentNodeInfo, CurrentAccArea,
                        errinfo, true);
                    var opgame = CurrentAccGame == null
                        ? ViewModelLocator.GameDetailVM.CurrentGameInfo
                        : CurrentAccGame;

                    if (opgame != null)
                    {
                        var inTerritory = opgame.Inland == 0
                            ? BIArea.domestic.GetDescription()
                            : BIArea.GOABROAD.GetDescription();
                        var game = ViewModelLocator.LocalGameVM.GetLocalGameInfo(opgame.ID.ToString());
                        var exists = !game.Path.IsNullOrWhiteSpace();
                        var gameDir = opgame.GameDevice == (int)AccDeviceType.PC
                            ? (exists ? game.Path : op.Extension.GameInfoExtension.GetGamePath(opgame))
                            : "";
                        var isDlGame = opgame.GameDevice == (int)AccDeviceType.PC ? (exists && !string.IsNullOrWhiteSpace(gameDir) ? "是" : "否") : "否";
                        var isPackageExistsGame = (opgame.GameDevice == (int)AccDeviceType.PC ? (isDlGame == "是" ? "否" : "是") : "否");
                        var isInSpeedGameList = ViewModelLocator.LocalGameVM.LocalGameInfoSource
                            .Any(t => t.PackageName == opgame.PackageName)
                            ? BIIsResultNull.Exist
                            : BIIsResultNull.NotExist;
                        var terminal = opgame.GameDevice == (int)AccDeviceType.PC ? BIGameTerminal.win : BIGameTerminal.cloud;

                        OPLogHelper.PostOpLog(new GameStartEvent(
                            new BIGameStartImportInfo(currentAccBIContext.StartActionType,
                                currentAccBIContext.CurrentAppPage, biExposeSite),
                            biAppPage.GetDescription(), biAreaType.GetDescription(), biExposeSite,
                            opgame.ExposeSort, gameDir, isDlGame, isPackageExistsGame,
                            isInSpeedGameList.GetDescription(), BIStartStatus.AccFailed.GetDescription(),
                            "未获取到任何加速模式", opgame.Name,
                            opgame.PackageName,
                            terminal.GetDescription(), inTerritory,
                            "", opgame.ID, "0", "0", "0",
                            CurrentNodeInfo?.IP, ""
                        ), ViewModelLocator.UserInfoVM?.UserInfo);
                    }

                    return;
                }
                else
                {
                    // 查找优先级最高的模式
                    var accMode =
                        accModeList.OrderByDescending(x => x.PriorityLevel).First();
                    // The mode with the highest PriorityLevel wins. For example, levels 1, 5 and 3
                    // select the mode with 5. Among equal levels, OrderByDescending keeps list
                    // order, so the first listed one is taken.
                    CurrentAccMode = accMode;
                    Log.Logger.Information("current acc game mod ->" + CurrentAccMode.ModeName);
                }
            }


            // Node selection follows. PC games refresh through RefreshGameNode; other devices
            // fetch and choose nodes inline below.
            CurrentProgress = 30;

            SendMsg(new(CurrentAccGame, CurrentNodeInfo, "正在获取节点详情...", GameAccStatus,
                CurrentProgress));
            // Only the non-PC branch sets CurrentNodeInfo, the DL and SN nodes, and _accOPNode in
            // this method.
            if (CurrentAccDeviceType == AccDeviceType.pc)
            {
                // 更新游戏节点列表
                if (!await RefreshGameNode(false))
                {
                    // A failed node refresh goes through Breaker with the current mode, so a retry
                    // keeps the mode chosen above.
                    errinfo = new AppErrInfo
                    {
                        ErrType = AppErrType.NotFoundNode,
                        ErrMsg = "获取游戏节点失败请重试."
                    };
                    Breaker(CurrentAccMode, errinfo);

                    var opgame = CurrentAccGame == null
                        ? ViewModelLocator.GameDetailVM.CurrentGameInfo
                        : CurrentAccGame;

                    if (opgame != null)
                    {
                        var inTerritory = opgame.Inland == 0
                            ? BIArea.domestic.GetDescription()
                            : BIArea.GOABROAD.GetDescription();
                        var game = ViewModelLocator.LocalGameVM.GetLocalGameInfo(opgame.ID.ToString());
                        var exists = !game.Path.IsNullOrWhiteSpace();
                        var gameDir = opgame.GameDevice == (int)AccDeviceType.PC
                            ? (exists ? game.Path : op.Extension.GameInfoExtension.GetGamePath(opgame))
                            : "";
                        var isDlGame = opgame.GameDevice == (int)AccDeviceType.PC ? (exists && !string.IsNullOrWhiteSpace(gameDir) ? "是" : "否") : "否";
                        var isPackageExistsGame = (opgame.GameDevice == (int)AccDeviceType.PC ? (isDlGame == "是" ? "否" : "是") : "否");
                        var isInSpeedGameList = ViewModelLocator.LocalGameVM.LocalGameInfoSource
                            .Any(t => t.PackageName == opgame.PackageName)
                            ? BIIsResultNull.Exist
                            : BIIsResultNull.NotExist;
                        var terminal = opgame.GameDevice == (int)AccDeviceType.PC ? BIGameTerminal.win : BIGameTerminal.cloud;

                        OPLogHelper.PostOpLog(new GameStartEvent(
                            new BIGameStartImportInfo(currentAccBIContext.StartActionType,
                                currentAccBIContext.CurrentAppPage, biExposeSite),
                            biAppPage.GetDescription(), biAreaType.GetDescription(), biExposeSite,
                            opgame.ExposeSort, gameDir, isDlGame, isPackageExistsGame,
                            isInSpeedGameList.GetDescription(), BIStartStatus.AccFailed.GetDescription(),
                            "获取游戏节点失败请重试", opgame.Name,
                            opgame.PackageName,
                            terminal.GetDescription(), inTerritory,
                            "", opgame.ID, "0", "0", "0",
                            CurrentNodeInfo?.IP, ""
                        ), ViewModelLocator.UserInfoVM?.UserInfo);
                    }


                    // Returning here skips the gateway and driver steps, which both need
                    // CurrentNodeInfo.IP.
                    return;
                }
            }
            else
            {
                // The result holds separate common and VIP node lists, each with major nodes.
                // IsSuccess false stops the start before any list is read.
                var op_node_task =
                    await ViewModelLocator.GameNodeVM.GetOPGameNodes(CurrentAccGame);
                if (!op_node_task.IsSuccess)
                {
                    errinfo = new AppErrInfo
                    {
                        ErrType = AppErrType.NotFoundNode,
                        ErrMsg = "获取游戏节点失败请重试."
                    };
                    Breaker(CurrentAccMode, errinfo);

                    var opgame = CurrentAccGame == null
                        ? ViewModelLocator.GameDetailVM.CurrentGameInfo
                        : CurrentAccGame;

                    if (opgame != null)
                    {
                        var inTerritory = opgame.Inland == 0
                            ? BIArea.domestic.GetDescription()
                            : BIArea.GOABROAD.GetDescription();
                        var game = ViewModelLocator.LocalGameVM.GetLocalGameInfo(opgame.ID.ToString());
                        var exists = !game.Path.IsNullOrWhiteSpace();
                        var gameDir = opgame.GameDevice == (int)AccDeviceType.PC
                            ? (exists ? game.Path : op.Extension.GameInfoExtension.GetGamePath(opgame))
                            : "";
                        var isDlGame = opgame.GameDevice == (int)AccDeviceType.PC ? (exists && !string.IsNullOrWhiteSpace(gameDir) ? "是" : "否") : "否";
                        var isPackageExistsGame = (opgame.GameDevice == (int)AccDeviceType.PC ? (isDlGame == "是" ? "否" : "是") : "否");
                        var isInSpeedGameList = ViewModelLocator.LocalGameVM.LocalGameInfoSource
                            .Any(t => t.PackageName == opgame.PackageName)
                            ? BIIsResultNull.Exist
                            : BIIsResultNull.NotExist;
                        var terminal = opgame.GameDevice == (int)AccDeviceType.PC ? BIGameTerminal.win : BIGameTerminal.cloud;

                        OPLogHelper.PostOpLog(new GameStartEvent(
                            new BIGameStartImportInfo(currentAccBIContext.StartActionType,
                                currentAccBIContext.CurrentAppPage, biExposeSite),
                            biAppPage.GetDescription(), biAreaType.GetDescription(), biExposeSite,
                            opgame.ExposeSort, gameDir, isDlGame, isPackageExistsGame,
                            isInSpeedGameList.GetDescription(), BIStartStatus.AccFailed.GetDescription(),
                            "获取游戏节点失败请重试", opgame.Name,
                            opgame.PackageName,
                            terminal.GetDescription(), inTerritory,
                            "", opgame.ID, "0", "0", "0",
                            CurrentNodeInfo?.IP, ""
                        ), ViewModelLocator.UserInfoVM?.UserInfo);
                    }

                    return;
                }

                // fastest_node stays null unless a proxy list is expanded; the dispatch report
                // further down depends on that.
                LocalGameNode fastest_node = null;
                var localGameNodeList = new List<LocalGameNode>();
                OPNodeInfo node = null;
                // With no node set, one is chosen here. A node set beforehand is kept, and can
                // only be swapped for a faster proxy of the same ID in the else branch.
                if (CurrentNodeInfo == null)
                {
                    // The local record supplies the per-game PriorityHistoryNode flag. The global
                    // AccNodeMode setting of 1 enables the same history lookup for every game.
                    var info =
                        ViewModelLocator.LocalGameVM.GetLocalGameInfo(CurrentAccGame?.ID.ToString());

                    //如果设置了优先历史节点且上次选择的是vip节点 则排除非vip节点
                    if (ViewModelLocator.AppSettingVM.AccNodeMode == 1 ||
                        info.PriorityHistoryNode == true)
                    {
                        // The last node is stored per game with its name and VIP flag; see
                        // _accOPNode, which is built later in this method.
                        var lastnode =
                            ViewModelLocator.GameNodeVM.GetOPGameLastNode(CurrentAccGame);
                        if (lastnode != null)
                        {
                            // The stored flag picks which list to search, so a VIP last node is
                            // looked up only among VIP major nodes.
                            if (lastnode.IsVipNode)
                            {
                                // A missing list, or a last node no longer listed, leaves node
                                // null, and the fallback below picks a common node.
                                node = op_node_task.VipNodes?.MajorNodes
                                    ?.FirstOrDefault(x => x.GameNodeName == lastnode.Node);
                            }
                            else
                            {
                                // A common last node is matched by GameNodeName among the common
                                // major nodes only.
                                node = op_node_task.CommonNodes?.MajorNodes
                                    ?.FirstOrDefault(x => x.GameNodeName == lastnode.Node);
                            }
                        }
                    }

                    // The fallback is the first common major node whose GameNode has an IP. A null
                    // common list leaves node null. If the list exists but no entry has an IP,
                    // First throws and the outer catch ends the start.
                    if (node == null)
                    {
                        //如果未找到任何可用节点
                        node = op_node_task.CommonNodes?.MajorNodes?.First(x =>
                            !string.IsNullOrEmpty(x.GameNode.IP));
                    }

                    // Reached only when the common list or its major nodes are null. The branch
                    // posts the failure event with the "no usable node" reason and returns.
                    if (node == null)
                    {
                        errinfo = new AppErrInfo
                        {
                            ErrType = AppErrType.NotFoundNode,
                            ErrMsg = "未发现任何可用节点."
                        };
                        var opgame = CurrentAccGame == null
                            ? ViewModelLocator.GameDetailVM.CurrentGameInfo
                            : CurrentAccGame;

                        if (opgame != null)
                        {
                            var inTerritory = opgame.Inland == 0
                                ? BIArea.domestic.GetDescription()
                                : BIArea.GOABROAD.GetDescription();
                            var game = ViewModelLocator.LocalGameVM.GetLocalGameInfo(opgame.ID.ToString());
                            var exists = !game.Path.IsNullOrWhiteSpace();
                            var gameDir = opgame.GameDevice == (int)AccDeviceType.PC
                                ? (exists ? game.Path : op.Extension.GameInfoExtension.GetGamePath(opgame))
                                : "";
                            var isDlGame = opgame.GameDevice == (int)AccDeviceType.PC
                                ? (exists && !string.IsNullOrWhiteSpace(gameDir) ? "是" : "否")
                                : "否";
                            var isPackageExistsGame = (opgame.GameDevice == (int)AccDeviceType.PC ? (isDlGame == "是" ? "否" : "是") : "否");
                            var isInSpeedGameList = ViewModelLocator.LocalGameVM.LocalGameInfoSource
                                .Any(t => t.PackageName == opgame.PackageName)
                                ? BIIsResultNull.Exist
                                : BIIsResultNull.NotExist;
                            var terminal = opgame.GameDevice == (int)AccDeviceType.PC ? BIGameTerminal.win : BIGameTerminal.cloud;

                            OPLogHelper.PostOpLog(new GameStartEvent(
                                new BIGameStartImportInfo(currentAccBIContext.StartActionType,
                                    currentAccBIContext.CurrentAppPage, biExposeSite),
                                biAppPage.GetDescription(), biAreaType.GetDescription(), biExposeSite,
                                opgame.ExposeSort, gameDir, isDlGame, isPackageExistsGame,
                                isInSpeedGameList.GetDescription(), BIStartStatus.AccFailed.GetDescription(),
                                "未发现任何可用节点", opgame.Name,
                                opgame.PackageName,
                                terminal.GetDescription(), inTerritory,
                                "", opgame.ID, "0", "0", "0",
                                CurrentNodeInfo?.IP, ""
                            ), ViewModelLocator.UserInfoVM?.UserInfo);
                        }


                        // The return keeps the gateway lookup from parsing a missing node IP.
                        return;
                    }
                    else
                    {
                        // When the chosen major node has a proxy list, the lowest TotalDelay
                        // candidate is used instead of the node's own address. For example, delays
                        // of 80, 35 and 120 select the candidate with 35.
                        if (node.ProxyList?.Any() == true)
                        {
                            Log.Debug("find proxy list node");
                            // Each proxy entry becomes a LocalGameNode with a measured TotalDelay.
                            // The mode type is passed as an int, and false is given where the
                            // user-chosen branch passes true.
                            localGameNodeList = ViewModelLocator.GameNodeVM.GetLocalNode(
                                node.ProxyList,
                                (int)CurrentAccMode.Type, false);
                            // Selects the lowest TotalDelay; among equal delays, the earliest
                            // candidate in the list wins.
                            fastest_node = localGameNodeList.OrderBy(x => x.TotalDelay).First();
                            CurrentNodeInfo = fastest_node.GameNodeInfo;
                        }
                        else
                        {
                            // Without proxies, the major node's own GameNode is the tunnel
                            // endpoint.
                            CurrentNodeInfo = node.GameNode;
                        }

                        // The shown name comes from the major node's Server, even when a proxy
                        // candidate supplied the address.
                        CurrentNodeInfo.Name = node.Server;
                        // The download and login nodes always come from the major node, never from
                        // the proxy candidate.
                        CurrentDLNodeInfo = node.DownLoadNode;
                        CurrentSNNodeInfo = node.LoginNode;
                    }
                }
                else
                {
                    // For a preset node, only the common major nodes are searched by ID. When no
                    // entry matches, node stays null and _accOPNode becomes null.
                    node = op_node_task.CommonNodes?.MajorNodes?.FirstOrDefault(x => x.GameNode.ID == CurrentNodeInfo.ID);
                    // The swap happens only when the matching common major node has a non-empty
                    // proxy list. Otherwise CurrentNodeInfo stays as set, and the DL and SN nodes
                    // are not touched here.
                    if (op_node_task.CommonNodes?.MajorNodes?.Any(x =>
                            x.GameNode.ID == CurrentNodeInfo.ID && x.ProxyList?.Any() == true) == true)
                    {
                        Log.Debug("select area include minor nodes and proxy list > 0");
                        var selectNode = op_node_task.CommonNodes.MajorNodes.First(x =>
                            x.GameNode.ID == CurrentNodeInfo.ID && x.ProxyList?.Any() == true);
                        // Same expansion as above, but with true as the third argument.
                        localGameNodeList = ViewModelLocator.GameNodeVM.GetLocalNode(selectNode.ProxyList,
                            (int)CurrentAccMode.Type, true);
                        fastest_node = localGameNodeList.OrderBy(x => x.TotalDelay).First();
                        // The preset name is saved before the swap and put back on the proxy
                        // candidate, so the UI keeps showing the area the user picked.
                        var nodeName = CurrentNodeInfo.Name;
                        CurrentNodeInfo = fastest_node.GameNodeInfo;
                        CurrentNodeInfo.Name = nodeName;
                        CurrentDLNodeInfo = selectNode.DownLoadNode;
                        CurrentSNNodeInfo = selectNode.LoginNode;
                    }
                }

                // The record names the major node, not the proxy candidate. IsVipNode is decided
                // by whether this same object is in the VIP major list, so a node found in the
                // common list reports false.
                _accOPNode = node == null ? null : new OPHistoryNodeInfo { Node = node.GameNodeName, GameID = CurrentAccGame.ID.ToString(),
                    IsVipNode = op_node_task.VipNodes?.MajorNodes?.Contains(node) == true };

                // Delay reporting happens only when a proxy candidate was chosen. Direct
                // major-node starts skip it.
                if (fastest_node != null)
                {
                    var localList = new List<LocalGameNode>();
                    // Peers are candidates that share the winner's Server. For example, candidates
                    // on servers A, A and B, with the winner on A, give a two-entry list
                    // containing the winner itself.
                    if (localGameNodeList.Any(x => x.Server == fastest_node.Server))
                    {
                        localList = new List<LocalGameNode>(localGameNodeList
                            .Where(x => x.Server == fastest_node.Server));
                    }

                    // Reports the chosen endpoint as "ip:port" with its measured and center
                    // delays, plus the peers serialized to JSON-like text. An empty string stands
                    // in for the peer list when there are no peers.
                    new NetAllocationDelay(CurrentAccGame.PackageName,
                        fastest_node.GameNodeInfo.ID,
                        $"{fastest_node.GameNodeInfo.IP}:{fastest_node.GameNodeInfo.Port}",
                        fastest_node.GameNodeInfo.IP,
                        fastest_node.Delay, fastest_node.GameNodeInfo.Delay,
                        localList.Any() == true
                            ? localList.Select(x => new
                            {
                                x.GameNodeInfo.IP,
                                x.Delay,
                                CenterDelay = x.GameNodeInfo.Delay
                            }).GetSerialization()
                            : "").Fire();

                    // The same choice is sent as a BI dispatch event: the chosen node first, then
                    // every peer on its server.
                    OPLogHelper.PostOpLog(new DispatchNodeEvent(
                            CurrentAccGame,
                            new BIDispatchNode($"{fastest_node.GameNodeInfo.IP}:{fastest_node.GameNodeInfo.Port}",
                                fastest_node.Delay,
                                fastest_node.GameNodeInfo.Delay, fastest_node.GameNodeInfo.ID,
                                fastest_node.GameNodeInfo.IP,
                                fastest_node.GameNodeInfo.Port),
                            localList.Select(x => new BIDispatchNode($"{x.GameNodeInfo.IP}:{x.GameNodeInfo.Port}",
                                    x.Delay,
                                    x.GameNodeInfo.Delay, x.GameNodeInfo.ID, x.GameNodeInfo.IP,
                                    x.GameNodeInfo.Port))
                                .ToList()
                        ),
                        ViewModelLocator.UserInfoVM?.UserInfo
                    );
                }

                // Non-PC starts also flush the DNS cache through the Aivm view model; the system
                // DNS flush further down runs on both paths.
                await ViewModelLocator.AivmVM.FlushDnsCache();
            }

            #region 加速网关设置

            // From here on, both device paths share the steps, and all of them read
            // CurrentNodeInfo.
            CurrentProgress = 40;
            SendMsg(new(CurrentAccGame, CurrentNodeInfo, "正在获取网关...", GameAccStatus));

            Log.Information("get def gateway start");
            // The gateway is the route toward the node's own address. IPAddress.Parse throws on a
            // null or malformed IP, which sends the start to the outer catch.
            DefaultGateway = NetworkHelper.GetGatewayForDestination(IPAddress.Parse(CurrentNodeInfo.IP));
            Log.Information("get def gateway end");

            // Without a gateway, the start stops with NotFoundGateway and posts the failure event.
            if (DefaultGateway == null)
            {
                GameAccStatus = AccStatus.Error;
                SendMsg(new(CurrentAccGame, CurrentNodeInfo, "获取网关失败.", GameAccStatus,
                    0));
                Log.Logger.Error("get default gateway failed");
                errinfo = new AppErrInfo
                {
                    ErrType = AppErrType.NotFoundGateway,
                    ErrMsg = "获取网关失败."
                };
                StopAcc(CurrentAccGame, CurrentNodeInfo, CurrentAccArea, errinfo, true);
                var opgame = CurrentAccGame == null ? ViewModelLocator.GameDetailVM.CurrentGameInfo : CurrentAccGame;
                if (opgame != null)
                {
                    var inTerritory = opgame.Inland == 0
                        ? BIArea.domestic.GetDescription()
                        : BIArea.GOABROAD.GetDescription();
                    var game = ViewModelLocator.LocalGameVM.GetLocalGameInfo(opgame.ID.ToString());
                    var exists = !game.Path.IsNullOrWhiteSpace();
                    var gameDir = opgame.GameDevice == (int)AccDeviceType.PC
                        ? (exists
                            ? game.Path
                            : op.Extension.GameInfoExtension.GetGamePath(opgame))
                        : "";
                    var isDlGame = opgame.GameDevice == (int)AccDeviceType.PC ? (exists && !string.IsNullOrWhiteSpace(gameDir) ? "是" : "否") : "否";
                    var isPackageExistsGame = (opgame.GameDevice == (int)AccDeviceType.PC ? (isDlGame == "是" ? "否" : "是") : "否");
                    var isInSpeedGameList = ViewModelLocator.LocalGameVM.LocalGameInfoSource
                        .Any(t => t.PackageName == opgame.PackageName)
                        ? BIIsResultNull.Exist
                        : BIIsResultNull.NotExist;
                    var terminal = opgame.GameDevice == (int)AccDeviceType.PC ? BIGameTerminal.win : BIGameTerminal.cloud;

                    OPLogHelper.PostOpLog(new GameStartEvent(
                        new BIGameStartImportInfo(currentAccBIContext.StartActionType,
                            currentAccBIContext.CurrentAppPage, biExposeSite),
                        biAppPage.GetDescription(), biAreaType.GetDescription(), biExposeSite,
                        opgame.ExposeSort, gameDir, isDlGame, isPackageExistsGame,
                        isInSpeedGameList.GetDescription(), BIStartStatus.AccFailed.GetDescription(),
                        "获取网关失败", opgame.Name,
                        opgame.PackageName,
                        terminal.GetDescription(), inTerritory,
                        "", opgame.ID, "0", "0", "0",
                        CurrentNodeInfo?.IP, ""
                    ), ViewModelLocator.UserInfoVM?.UserInfo);
                }


                return;
            }


            #endregion

            // The adapter mode is found for the same destination and only logged and stored here;
            // the services below do not read it in this method.
            IsWLAN = NetworkHelper.IsWLAN(IPAddress.Parse(CurrentNodeInfo.IP));
            Log.Logger.Information($"currnet network mode-> {IsWLAN}");
            CurrentProgress = 50;
            SendMsg(new(CurrentAccGame, CurrentNodeInfo, "刷新DNS", GameAccStatus,
                CurrentProgress));
            // Runs the system DNS flush so cached answers from before the tunnel do not linger.
            NetworkHelper.flushdns();
            // Stays at its default unless a case below assigns a started status. Its IsStart
            // decides between the success and failure paths at the end.
            AccStartStatus acc_service_status = new AccStartStatus();
            CurrentProgress = 60;
            SendMsg(new(CurrentAccGame, CurrentNodeInfo, "启动加速服务中...", GameAccStatus,
                CurrentProgress));

            Log.Logger.Information("acc start service mode -> " + CurrentAccMode?.ModeName);


            Log.Information("game acc service start");
            // The device ID goes into every Head string. ConfigureAwait(false) lets the rest of
            // the method continue on a pool thread, which the blocking caller allows.
            var devid = await AppHelper.GetDeviceIdAsync().ConfigureAwait(false);
            // Each known mode assigns CurrentAccService and acc_service_status. An unknown type
            // stops the start inside the switch.
            switch (CurrentAccMode.Type)
            {
                case AccModeType.WFP:
                    // The NetFilter instance is kept in CurrentAccService. The speed-limit timer
                    // later casts it back to reach its NF handle.
                    CurrentAccService = new NetFilter();
                    LocalConfig proxyConfig = null;
                    LocalConfig proxySiteConfig = null;
                    // PC games build up to two local redirectors, one for game traffic and one for
                    // site or download traffic, from PCSpeedInfo.
                    if (CurrentAccDeviceType == AccDeviceType.pc)
                    {
                        // The default setting holds local custom overrides: hosts, ICMP delay and
                        // proxy, node fill and ping type. Any of them win over the server's
                        // PCSpeedInfo values below.
                        var hosts_setting = CurrentAccGame.PCSpeedInfo.GetDefSetting();
                        
                        // A game redirector is built only when the server names the game
                        // processes. Without them, proxyConfig stays null and the game redirector
                        // address is empty.
                        if (!string.IsNullOrWhiteSpace(CurrentAccGame.PCSpeedInfo.PlayProgress))
                        {
                            if (CurrentAccGame.PCSpeedInfo.Type != 1)
                            {
                                Log.Logger.Information($"acc typ ->{CurrentAccGame.PCSpeedInfo.Type} package name changed site");
                            }

                            // Carries the game, download and login node credentials. Head is the
                            // package name, then Rid and device ID. Type 1 uses the game package
                            // name; any other Type uses the site package name, e.g. Type 2 gives
                            // SiteCommonPackageName:rid,devid.
                            proxyConfig = new LocalConfig
                            {
                                IP = CurrentNodeInfo?.IP,
                                Method = CurrentNodeInfo?.Key,
                                Password = CurrentNodeInfo?.OutUP,
                                Port = CurrentNodeInfo != null ? CurrentNodeInfo.Port : 0,
                                DLIP = CurrentDLNodeInfo?.IP,
                                DLMethod = CurrentDLNodeInfo?.Key,
                                DLPort = CurrentDLNodeInfo != null ? CurrentDLNodeInfo.Port : 0,
                                DLPassword = CurrentDLNodeInfo?.OutUP,
                                SIIP = CurrentSNNodeInfo?.IP,
                                SIMethod = CurrentSNNodeInfo?.Key,
                                SIPort = CurrentSNNodeInfo != null ? CurrentSNNodeInfo.Port : 0,
                                SIPassword = CurrentSNNodeInfo?.OutUP,
                                Local = "127.0.0.1",
                                Local_Port = NetworkHelper.GetAvailablePort(16777),
                                Head = $"{(CurrentAccGame.PCSpeedInfo.Type != 1 ? SiteCommonPackageName : GameCommonPackageName)}:{ViewModelLocator.UserInfoVM.UserInfo?.Rid},{devid}"
                            };
                        }

                        // A site redirector is considered only when the server names download
                        // processes.
                        if (!string.IsNullOrWhiteSpace(CurrentAccGame.PCSpeedInfo.DownProgress))
                        {

                            // The download node starts as the DL node. It can then be replaced by
                            // the game node and, after that, by the Cf download node, so the last
                            // match wins.
                            var dlNode = CurrentDLNodeInfo;
                            // Either a local NodeFillDownload of 1 or a server PlayToDown of 1
                            // routes download traffic through the game node.
                            if (hosts_setting?.NodeFillDownload == 1 || CurrentAccGame.PCSpeedInfo.PlayToDown == 1)
                            {
                                Log.Logger.Information("custom config game node fill dw node: " +
                                                       $"{dlNode?.IP.FormatIP()}:{dlNode?.Port} -> " +
                                                       $"game node: {CurrentNodeInfo?.IP.FormatIP()}:{CurrentNodeInfo?.Port}");
                                dlNode = CurrentNodeInfo;
                            }

                            // A Cf download node with a non-blank IP overrides both earlier
                            // choices.
                            if (CurrentCfDownloadNodeInfo?.IP.IsNullOrWhiteSpace() == false)
                            {
                                dlNode = CurrentCfDownloadNodeInfo;
                                Log.Logger.Information("found cf down fill down node");
                            }

                            // Without a usable address, proxySiteConfig stays null and only a
                            // warning is logged.
                            if (dlNode != null && !dlNode.IP.IsNullOrWhiteSpace())
                            {
                                // The Head package name depends only on the local
                                // NodeFillDownload. PlayToDown alone moves the node, but it keeps
                                // the site package name.
                                proxySiteConfig = new LocalConfig
                                {
                                    IP = dlNode?.IP,
                                    Method = dlNode?.Key,
                                    Password = dlNode?.OutUP,
                                    Port = dlNode != null ? dlNode.Port : 0,
                                    SIIP = CurrentSNNodeInfo?.IP,
                                    SIMethod = CurrentSNNodeInfo?.Key,
                                    SIPort = CurrentSNNodeInfo != null ? CurrentSNNodeInfo.Port : 0,
                                    SIPassword = CurrentSNNodeInfo?.OutUP,
                                    Local = "127.0.0.1",
                                    Local_Port = NetworkHelper.GetAvailablePort(15577),
                                    Head =
                                        $"{(hosts_setting?.NodeFillDownload == 1 ? GameCommonPackageName : SiteCommonPackageName)}:{ViewModelLocator.UserInfoVM.UserInfo.Rid},{devid}",
                                    PluginName = dlNode?.PluginName,
                                    PluginOption = dlNode?.PluginOption
                                };
                            }
                            else
                            {
                                Log.Logger.Warning("not found dl node");
                            }
                        }

                        // -1 is passed on when neither the server nor the local setting gives a
                        // delay.
                        var icmpDelayTime = -1;
                        // A positive server value is taken first; zero or negative values are
                        // ignored.
                        if (CurrentAccGame.PCSpeedInfo.IcmpDelayTime > 0)
                        {
                            icmpDelayTime = CurrentAccGame.PCSpeedInfo.IcmpDelayTime;
                            Log.Logger.Information("server config icmp delay open -> " +
                                                   icmpDelayTime);
                        }

                        if (hosts_setting != null && !hosts_setting.ICMPDelay.IsNullOrWhiteSpace())
                        {
                            // A local value always replaces the server one, and TryParse sets 0 on
                            // text that is not a number. For example, "abc" turns a server delay
                            // of 30 into 0.
                            int.TryParse(hosts_setting.ICMPDelay, out icmpDelayTime);
                            Log.Logger.Information("custom config icmp delay open -> " +
                                                   icmpDelayTime);
                        }

                        // The server switch is the start value. The local setting can only force
                        // it on, never off.
                        var icmpProxy = CurrentAccGame.PCSpeedInfo.IcmpSwitch;
                        if (CurrentAccGame.PCSpeedInfo.IcmpSwitch == 1)
                        {
                            Log.Logger.Information("server config icmp proxy open -> true");
                        }

                        if (hosts_setting?.ICMPProxy == 1)
                        {
                            icmpProxy = 1;
                            Log.Logger.Information("custom config icmp proxy open -> true");
                        }

                        // This server DNS value is used only by the PC configuration; the non-PC
                        // branch passes its own fixed RemoteDns.
                        string dns = CurrentAccGame.PCSpeedInfo.Dns;

                        // BypassDns is true when the DNS config exists with blank upstreams, or
                        // when the user's RemoteDns setting is off. With no DNS config at all, the
                        // first test is false, so only the setting decides. A null redirector
                        // config gives an empty local address.
                        acc_service_status = CurrentAccService.Start(new NetFilterConfig(proxyConfig, proxySiteConfig,
                            CurrentAccGame.PCSpeedInfo.HoldUrl)
                        {
                            DnsConfig = CurrentAccGame.DnsProxyConfig,
                            BypassDns = CurrentAccGame.DnsProxyConfig?.UPStreams.IsNullOrWhiteSpace() == true ||
                                        ViewModelLocator.AppSettingVM.RemoteDns == false,
                            RemoteDns = dns,
                            ProxyProcess = CurrentAccGame.PCSpeedInfo.PlayProgress,
                            ProxySiteProcess = CurrentAccGame.PCSpeedInfo.DownProgress,
                            LimitProcess = CurrentAccGame.PCSpeedInfo.SpeedLimitProgressList,
                            LimitSpeed = CurrentAccGame.PCSpeedInfo.SpeedLimitProgressRate,
                            OpenICMP = true,
                            ICMPAddress = CurrentNodeInfo?.IP,
                            LocalRedirectorAddress = proxyConfig == null ? "" : $"127.0.0.1:{proxyConfig.Local_Port}",
                            LocalSiteRedirectorAddress = proxySiteConfig == null ? "" : $"127.0.0.1:{proxySiteConfig.Local_Port}",
                            ICMPDelay = icmpDelayTime,
                            ICMPProxy = icmpProxy == 1
                        });
                        // Site acceleration runs unless the server sets ClosePageSpeed to 1. The
                        // local record's CloseSiteAcc flag, false when there is no record, is
                        // passed along.
                        if (CurrentAccGame.PCSpeedInfo.ClosePageSpeed != 1)
                        {
                            var game = ViewModelLocator.LocalGameVM.GetLocalGameInfo(CurrentAccGame.ID.ToString());
                            SiteNodeAcc(devid, UseLocalSystemProxy, game?.CloseSiteAcc ?? false);
                        }
                    }
                    else
                    {
                        // Inland 2 starts no service at all; the start is reported as successful
                        // with only IsStart set.
                        if (CurrentAccGame.OPSpeedInfo?.Inland == 2)
                        {
                            acc_service_status = new AccStartStatus()
                            {
                                IsStart = true
                            };
                        }
                        else
                        {
                           
                            // Blank DL and SN addresses or keys are turned into null so that they
                            // are left out of the config, not sent as empty strings. The local
                            // port search starts from 16778, next to the PC game port.
                            proxyConfig = new LocalConfig
                            {
                                IP = CurrentNodeInfo?.IP,
                                Method = CurrentNodeInfo?.Key,
                                Password = CurrentNodeInfo?.OutUP,
                                Port = CurrentNodeInfo != null ? CurrentNodeInfo.Port : 0,
                                DLIP = string.IsNullOrEmpty(CurrentDLNodeInfo?.IP) ? null : CurrentDLNodeInfo?.IP,
                                DLMethod = string.IsNullOrEmpty(CurrentDLNodeInfo?.Key) ? null : CurrentDLNodeInfo?.Key,
                                DLPort = CurrentDLNodeInfo != null ? CurrentDLNodeInfo.Port : 0,
                                DLPassword = CurrentDLNodeInfo?.OutUP,
                                SIIP = string.IsNullOrEmpty(CurrentSNNodeInfo?.IP) ? null : CurrentSNNodeInfo?.IP,
                                SIMethod = string.IsNullOrEmpty(CurrentSNNodeInfo?.Key) ? null : CurrentSNNodeInfo?.Key,
                                SIPort = CurrentSNNodeInfo != null ? CurrentSNNodeInfo.Port : 0,
                                SIPassword = CurrentSNNodeInfo?.OutUP,
                                Local = "127.0.0.1",
                                Local_Port = NetworkHelper.GetAvailablePort(16778),
                                Head = $"{CurrentAccGame.PackageName}:{ViewModelLocator.UserInfoVM.UserInfo?.Rid},{devid}"
                            };
                            proxySiteConfig = null;

                            // These three lists fill the NetFilterConfig: the ACL BypassList goes
                            // to bypass, SiList to proxyProcess, and DlList to white_list.
                            var white_list = new List<string>();
                            var bypass = new List<string>();
                            var proxyProcess = new List<string>();
                            // Users with Flag 4 get the VIP ACL lists; all others get the common
                            // ones. A missing level leaves the list empty.
                            if (ViewModelLocator.UserInfoVM.UserInfo?.Flag == 4)
                            {
                                if (CurrentAccGame?.OPSpeedInfo?.AclPublic?.Vip?.Game?.BypassList != null)
                                {
                                    bypass.AddRange(CurrentAccGame.OPSpeedInfo.AclPublic.Vip.Game
                                        .BypassList);
                                }

                                if (CurrentAccGame?.OPSpeedInfo?.AclPublic?.Vip?.Game?.SiList != null)
                                {
                                    proxyProcess.AddRange(CurrentAccGame.OPSpeedInfo.AclPublic.Vip.Game.SiList);
                                }

                                if (CurrentAccGame?.OPSpeedInfo?.AclPublic?.Vip?.Game?.DlList != null)
                                {
                                    white_list.AddRange(CurrentAccGame.OPSpeedInfo.AclPublic.Vip.Game.DlList);
                                }
                            }
                            else
                            {
                                if (CurrentAccGame?.OPSpeedInfo?.AclPublic?.Common?.Game?.BypassList != null)
                                {
                                    bypass.AddRange(CurrentAccGame.OPSpeedInfo.AclPublic.Common.Game
                                        .BypassList);
                                }

                                if (CurrentAccGame?.OPSpeedInfo?.AclPublic?.Common?.Game?.SiList != null)
                                {
                                    proxyProcess.AddRange(CurrentAccGame.OPSpeedInfo.AclPublic.Common.Game.SiList);
                                }

                                if (CurrentAccGame?.OPSpeedInfo?.AclPublic?.Common?.Game?.DlList != null)
                                {
                                    white_list.AddRange(CurrentAccGame.OPSpeedInfo.AclPublic.Common.Game.DlList);
                                }
                            }

                            // Bit 0x4 of Client_Attr turns on HTTP-only proxying. For example, a
                            // Client_Attr of 6 gives 6 & 4 = 4 and turns it on; 3 gives 0 and
                            // leaves it off; a null value leaves it off.
                            long clientAttr = 0x00000004;
                            var onlyProxyHttpSwitch =
                                GameDependentInfo?.Client_Attr is { } && (GameDependentInfo.Client_Attr &
                                                                          clientAttr) == clientAttr;
                            // Non-PC traffic is captured from the one named VM process. The remote
                            // DNS and an ICMP delay of 20 are fixed here, not read from the
                            // server.
                            acc_service_status = CurrentAccService.Start(new NetFilterConfig(proxyConfig,
                                bypass, white_list, proxyProcess)
                            {
                                OnlyProxyHttp = onlyProxyHttpSwitch,
                                RemoteDns = "223.5.5.5",
                                DnsConfig = CurrentAccGame.DnsProxyConfig,
                                BypassDns = CurrentAccGame.DnsProxyConfig?.UPStreams.IsNullOrWhiteSpace() == true ||
                                            ViewModelLocator.AppSettingVM.RemoteDns == false,
                                ProxyProcess = "AivmVboxHeadless.exe",
                                OpenICMP = true,
                                ICMPAddress = CurrentNodeInfo?.IP,
                                LocalRedirectorAddress = $"127.0.0.1:{proxyConfig.Local_Port}",
                                ICMPDelay = 20
                            });
                        }
                    }


                    break;


                // Web mode hooks traffic toward the PC SpeedUrl through the current node, using
                // the site package name. A null node gives a null IP and port 0.
                case AccModeType.WEB:
                    CurrentAccService = new WebHook();
                    acc_service_status = CurrentAccService.Start(new WebHookConfig(CurrentNodeInfo?.IP,
                        CurrentNodeInfo != null ? CurrentNodeInfo.Port : 0,
                        CurrentNodeInfo?.Key,
                        CurrentNodeInfo?.OutUP, CurrentAccGame?.PCSpeedInfo.SpeedUrl,
                        SiteCommonPackageName, "", ""
                    ));

                    break;
                // StopAcc runs here and the start ends.
                default:
                    // Any other mode type reaches this branch: an Error status, a "not
                    // implemented" message, then the stop.
                    GameAccStatus = AccStatus.Error;
                    SendMsg(new(CurrentAccGame, CurrentNodeInfo, "暂未实现的加速模式", GameAccStatus,
                        0));
                    var ei = new AppErrInfo
                    {
                        ErrType = AppErrType.AccModeUnrealized,
                        ErrMsg = "暂未实现的加速模式"
                    };
                    StopAcc(CurrentAccGame, CurrentNodeInfo, CurrentAccArea, ei, true);
                    return;
            }

            Log.Information("game acc service end");


            // The service is running. The remaining steps are the hosts setup for PC games and the
            // success or failure handling.
            CurrentProgress = 70;

            #region 域名映射

            // The hosts step has its own try, so a failure to edit the hosts file is logged and
            // the start carries on.
            if (CurrentAccDeviceType == AccDeviceType.pc)
            {
                try
                {
                    var hosts_setting = CurrentAccGame.PCSpeedInfo.GetDefSetting();

                    // The file is touched only when the local setting or the server lists at least
                    // one host.
                    if (hosts_setting?.Hosts?.Any() == true ||
                        CurrentAccGame.PCSpeedInfo.Hosts?.Any() == true)
                    {
                        Log.Logger.Information("found host setting");

                        // Refresh reloads the file first, and the old "op_game" entries are then
                        // removed, so repeated starts replace entries instead of stacking
                        // duplicates.
                        HostsFile.Instance.Refresh();
                        if (HostsFile.Instance.Entries.Any(x => x.Comment == "op_game"))
                        {
                            var entries = HostsFile.Instance.Entries.Where(x => x.Comment == "op_game").ToList();
                            HostsFile.Instance.Entries.Remove(entries);
                        }

                        // A non-empty local list replaces the server list entirely, and its
                        // entries are added without any Enable check.
                        if (hosts_setting?.Hosts?.Any() == true)
                        {
                            hosts_setting.Hosts?.ForEach(host =>
                            {
                                HostsFile.Instance.Entries.Add(new HostsEntry
                                {
                                    Enabled = true,
                                    HostNames = host.Domain,
                                    IpAddress = host.IP,
                                    Comment = "op_game"
                                });
                                Log.Logger.Information($"custom config host ->  {host.Domain} {host.IP}");
                            });
                        }
                        else
                        {
                            CurrentAccGame.PCSpeedInfo.Hosts?.ForEach(host =>
                            {
                                // Server entries need Enable equal to 1. The return only ends this
                                // host's lambda, so the loop moves on to the next host.
                                if (host.Enable == 1)
                                {
                                    HostsFile.Instance.Entries.Add(new HostsEntry
                                    {
                                        Enabled = true,
                                        HostNames = host.Domain,
                                        IpAddress = host.IP,
                                        Comment = "op_game"
                                    });
                                    Log.Logger.Information($"host ->  {host.Domain} {host.IP}");
                                    return;
                                }

                                Log.Logger.Information(
                                    $"host ->  {host.Domain} {host.IP} enable->false");
                            });
                        }

                        // The file is written once, after all removals and additions.
                        HostsFile.Instance.Save();
                    }
                }
                catch (Exception e)
                {
                    Log.Logger.Error(e, "set host err");
                }
            }

            #endregion

            // Records the final node choice. For proxy-based starts it shows the candidate's
            // address, not the major node's.
            Log.Logger.Information($"current acc game id -> {CurrentAccGame?.ID} node id->{CurrentNodeInfo?.ID} ip-> " +
                                   $"{CurrentNodeInfo?.IP?.FormatIP()}:{CurrentNodeInfo?.Port}");


            if (CurrentDLNodeInfo != null)
                Log.Logger.Information(
                    $"current acc game id -> {CurrentAccGame?.ID} dl node id->{CurrentDLNodeInfo?.ID} dl ip-> " +
                    $"{CurrentDLNodeInfo?.IP?.FormatIP()}:{CurrentDLNodeInfo?.Port}");

            if (CurrentSNNodeInfo != null)
                Log.Logger.Information(
                    $"current acc game id -> {CurrentAccGame?.ID} si node id->{CurrentSNNodeInfo?.ID} dl ip-> " +
                    $"{CurrentSNNodeInfo?.IP?.FormatIP()}:{CurrentSNNodeInfo?.Port}");

            // Success path: the UI gets progress 100, then the running state, and the timers are
            // armed.
            if (acc_service_status.IsStart)
            {
                CurrentProgress = 100;
                // Android auto-start is signalled before the success messages, so its handler runs
                // before the status turns to RUNNING.
                if (CurrentAccDeviceType == AccDeviceType.android && AutoStartGame)
                {
                    AccEndEvent?.Invoke(true);
                }

                // accTimeWatch stops here. The one-second sleep holds the worker between progress
                // 100 and the next messages.
                accTimeWatch.Stop();
                Thread.Sleep(1000);
                SendMsg(new(CurrentAccGame, CurrentNodeInfo, "加速成功", GameAccStatus,
                    CurrentProgress));
                Log.Information($"current  game {CurrentAccGame.Name}  acc  successful");
                // "加速成功" is sent with the earlier status; only "加速完成" carries RUNNING.
                GameAccStatus = AccStatus.RUNNING;
                SendMsg(new(CurrentAccGame, CurrentNodeInfo, "加速完成", GameAccStatus,
                    0));

                // The success event is posted only when CheckGameInfo is set, so starts that skip
                // the refresh also skip this report.
                if (CheckGameInfo && CurrentAccGame != null)
                {
                    var inTerritory = CurrentAccGame.Inland == 0
                        ? BIArea.domestic.GetDescription()
                        : BIArea.GOABROAD.GetDescription();
                    var game = ViewModelLocator.LocalGameVM.GetLocalGameInfo(CurrentAccGame.ID.ToString());
                    var exists = !game.Path.IsNullOrWhiteSpace();
                    var gameDir = CurrentAccGame.GameDevice == (int)AccDeviceType.PC
                        ? (exists
                            ? game.Path
                            : op.Extension.GameInfoExtension.GetGamePath(CurrentAccGame))
                        : "";
                    var isDlGame = CurrentAccGame.GameDevice == (int)AccDeviceType.PC ? (exists && !string.IsNullOrWhiteSpace(gameDir) ? "是" : "否") : "否";
                    // Written as the inverse of exists instead of isDlGame. It gives the same
                    // result as the failure branches, since exists already implies a non-blank
                    // gameDir.
                    var isPackageExistsGame = (CurrentAccGame.GameDevice == (int)AccDeviceType.PC ? (!exists ? "是" : "否") : "否");
                    // Any runs over a copy of the local game list, not over the live collection.
                    var isInSpeedGameList = new List<OPGameBaseInfo>(ViewModelLocator.LocalGameVM.LocalGameInfoSource)
                        .Any(t => t.PackageName == CurrentAccGame.PackageName)
                        ? BIIsResultNull.Exist
                        : BIIsResultNull.NotExist;
                    var terminal = CurrentAccGame.GameDevice == (int)AccDeviceType.PC ? BIGameTerminal.win : BIGameTerminal.cloud;

                    OPLogHelper.PostOpLog(new GameStartEvent(
                        new BIGameStartImportInfo(currentAccBIContext.StartActionType,
                            currentAccBIContext.CurrentAppPage, biExposeSite),
                        biAppPage.GetDescription(), biAreaType.GetDescription(), biExposeSite,
                        CurrentAccGame.ExposeSort, gameDir, isDlGame, isPackageExistsGame,
                        isInSpeedGameList.GetDescription(), BIStartStatus.AccSuccess.GetDescription(), "",
                        CurrentAccGame.Name, CurrentAccGame.PackageName,
                        terminal
                            .GetDescription(), inTerritory,
                        "", CurrentAccGame.ID, "0", "0", "0",
                        CurrentNodeInfo?.IP, ""
                    ), ViewModelLocator.UserInfoVM?.UserInfo);
                }


                #region 循环器

                // This stopwatch measures running time from the moment of success, not the start
                // duration that accTimeWatch holds.
                stopWatch = new Stopwatch();
                stopWatch.Start();
                TimeInfoTimer = new System.Timers.Timer();
                TimeInfoTimer.Interval = 1000;
                // With AutoReset off and a restart at the end of the handler, each tick is
                // scheduled only after the one before it finishes, so ticks never overlap.
                TimeInfoTimer.AutoReset = false;
                TimeInfoTimer.Elapsed += (o, s) =>
                {
                    var ts = stopWatch.Elapsed;
                    // Days are folded into hours. For example, 1 day, 2 h, 3 min and 4 s shows as
                    // "26:03:04".
                    string time = string.Format("{0:00}:{1:00}:{2:00}",
                        ts.Days * 24 + ts.Hours, ts.Minutes, ts.Seconds);
                    // CurrentAccTime is bound to the UI, so it is set through the dispatcher.
                    DispatcherHelper.CheckBeginInvokeOnUI(() => { CurrentAccTime = time; });
                    TimeInfoTimer.Start();
                };
                TimeInfoTimer.Start();
                var ping = new PingHelper();
                PingNodeTimer = new System.Timers.Timer();
                // The 1 ms interval makes the first round run at once; the rounds after it run every
                // two minutes, the heartbeat's pace (PingNodeRestfulAPI, PC games only).
                PingNodeTimer.Interval = 1;
                PingNodeTimer.AutoReset = false;
                {
                    PingNodeTimer.Elapsed += (o, s) =>
                    {
                        // After the first run, every later run waits two minutes.
                        PingNodeTimer.Interval = 120000;
                        string ping_str = "";
                        if (opaccelerlib.NetworkHelper.IsProxyIP(CurrentNodeInfo.IP, ref ping_str))
                        {
                            ping_str = ping_str.Split(":").First();
                            Log.Logger.Information("server config ping ip ->" + ping_str);
                        }
                        else
                        {
                            ping_str = CurrentNodeInfo.IP;
                        }

                        if (CurrentAccDeviceType == AccDeviceType.pc)
                        {
                            var hosts_setting = CurrentAccGame.PCSpeedInfo.GetDefSetting();
                            // PingType 1 uses PingHelper instead of ICMP. A result of -1 is
                            // reported as a delay of 0, and CurrentDelay is left unchanged in that
                            // case.
                            if (hosts_setting?.PingType == 1)
                            {
                                var pingDelay = ping.Ping(ping_str).Result;
                                Log.Logger.Information($"ping {ping_str} -> {pingDelay} ");
                                if (pingDelay == -1)
                                {
                                    if (CurrentAccGame != null)
                                    {
                                        var opnode = new OPNodeInfo(CurrentNodeInfo);
                                        new NetAllocationDelay(CurrentAccGame.PackageName,
                                            opnode?.GameNode.ID,
                                            $"{opnode?.GameNode.IP}:{opnode?.GameNode.Port}", opnode.GameNode.IP,
                                            0, opnode.Delay).Fire();
                                    }

                                    PingNodeTimer.Start();
                                    return;
                                }

                                if (CurrentAccGame != null)
                                {
                                    var opnode = new OPNodeInfo(CurrentNodeInfo);
                                    new NetAllocationDelay(CurrentAccGame.PackageName,
                                        opnode?.GameNode.ID,
                                        $"{opnode?.GameNode.IP}:{opnode?.GameNode.Port}", opnode.GameNode.IP,
                                        pingDelay, opnode.Delay).Fire();
                                }

                                PingNodeTimer.Start();
                                return;
                            }
                            else
                            {
                                // Any other ping type falls through to the ICMP ping below.
                                Log.Logger.Information("server config set ping type is icmp");
                            }
                        }
                        else
                        {
                            // Non-PC games with Inland 2 run no service, so they are not pinged;
                            // the timer is only rearmed.
                            if (CurrentAccGame.OPSpeedInfo?.Inland == 2)
                            {
                                Log.Logger.Information($"current acc opGame id ->{CurrentAccGame.ID} -> not ping");
                                PingNodeTimer.Start();
                                return;
                            }
                        }


                        // On failure, the delay is the time until Send gave up. For example, a
                        // timeout after about 5000 ms reports "5000ms" instead of an error.
                        DateTime startWT = DateTime.Now;
                        var reply = new Ping().Send(ping_str);
                        var endWT = DateTime.Now;
                        long delay;
                        if (reply.Status == IPStatus.Success)
                        {
                            delay = reply.RoundtripTime;
                        }
                        else
                        {
                            delay = (int)(endWT - startWT).TotalMilliseconds;
                        }
                        // Both success and failure update the shown delay, and the same value is
                        // reported to the server.
                        CurrentDelay = $"{delay}ms";

                        Log.Logger.Information($"ping {ping_str} -> {CurrentDelay} ");
                        if (CurrentAccGame != null)
                        {
                            var opnode = new OPNodeInfo(CurrentNodeInfo);
                            new NetAllocationDelay(CurrentAccGame.PackageName,
                                opnode?.GameNode.ID,
                                $"{opnode?.GameNode.IP}:{opnode?.GameNode.Port}", opnode.GameNode.IP,
                                delay, opnode.Delay).Fire();
                        }

                        PingNodeTimer.Start();
                    };
                }
                PingNodeTimer?.Start();

                UpdateGameInfoTimer = new Timer();
                // Speed-limit settings are reloaded every 30 minutes. Only PC games act on the
                // result.
                UpdateGameInfoTimer.Interval = 1000 * 60 * 30;
                UpdateGameInfoTimer.AutoReset = false;
                UpdateGameInfoTimer.Elapsed += (o, s) =>
                {
                    try
                    {
                        if (CurrentAccDeviceType == AccDeviceType.pc)
                        {
                            var detailRequest = new NetGameDetail(CurrentAccGame!.ID);
                            detailRequest.Fire();
                            // Code 1 is the only response treated as success; any other code
                            // leaves the limits as they are.
                            if (detailRequest.OPRes?.Code == 1)
                            {
                                var info = detailRequest.GameInfo;
                                // Only the limited-process list and the rate are compared. Other
                                // changed fields in the new details are ignored until the next
                                // start.
                                if (info.PCSpeedInfo.SpeedLimitProgressList !=
                                    CurrentAccGame.PCSpeedInfo.SpeedLimitProgressList ||
                                    info.PCSpeedInfo.SpeedLimitProgressRate !=
                                    CurrentAccGame.PCSpeedInfo.SpeedLimitProgressRate)
                                {
                                    Log.Information($"current  game {CurrentAccGame.Name}  " +
                                                    $"setting changed  " +
                                                    $"old progress lis->{CurrentAccGame.PCSpeedInfo.SpeedLimitProgressList} " +
                                                    $"new progress list -> {info.PCSpeedInfo.SpeedLimitProgressList} old rate ->{CurrentAccGame.PCSpeedInfo.SpeedLimitProgressRate} new rate -> {info.PCSpeedInfo.SpeedLimitProgressRate} " +
                                                    $"-> start");

                                    (CurrentAccService as NetFilter)!.NF!.SetLimit(
                                        info.PCSpeedInfo.SpeedLimitProgressList,
                                        info.PCSpeedInfo.SpeedLimitProgressRate);
                                    // The stored values are updated after SetLimit, so the next
                                    // check compares against what is now applied.
                                    CurrentAccGame.PCSpeedInfo.SpeedLimitProgressList = info.PCSpeedInfo.SpeedLimitProgressList;
                                    CurrentAccGame.PCSpeedInfo.SpeedLimitProgressRate = info.PCSpeedInfo.SpeedLimitProgressRate;
                                    Log.Information(
                                        $"current  game {CurrentAccGame.Name}  setting changed ->ok");
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure is logged, and the timer is restarted anyway, so one bad
                        // response does not end the checks.
                        Log.Error(e, "update game info");
                    }

                    UpdateGameInfoTimer.Start();
                };
                UpdateGameInfoTimer.Start();

                #endregion

                //检测游戏信息
                if (CurrentAccGame != null && CurrentAccDeviceType == AccDeviceType.pc)
                {
                    // With 120 checks at 60-second intervals, the wait lasts about two hours
                    // before it gives up.
                    var checkGameTimes = 0;
                    GameStartTimer = new Timer();
                    GameStartTimer.Interval = 60000;
                    // This timer repeats on its own, unlike the others, and it is stopped either
                    // on detection or when the count is used up.
                    GameStartTimer.AutoReset = true;
                    GameStartTimer.Elapsed += (o, s) =>
                    {
                        if (checkGameTimes >= 120)
                        {
                            GameStartTimer.Stop();
                            return;
                        }

                        checkGameTimes++;
                        // The window's tree is read on its own thread; this timer runs on a worker.
                        if (MainWindow.Instance.Dispatcher.Invoke(() =>
                                (VisualTreeHelper.GetChild(MainWindow.Instance, 0) as ContentPresenter)?.Content is Meet))
                        {
                            // Once the Meet view is the window's content, the status becomes 2 and
                            // is raised to 1 only if a fresh detail request returns code 1. The
                            // timer then stops after this single detection.
                            ViewModelLocator.GameDetailVM.CurrentGameInfo.GameStartStatus = 2;
                            var detailRequest = new NetGameDetail(CurrentAccGame.ID);
                            detailRequest.Fire();
                            if (detailRequest.OPRes.Code == 1)
                            {
                                ViewModelLocator.GameDetailVM.CurrentGameInfo.GameStartStatus = 1;
                            }

                            GameStartTimer.Stop();
                        }
                    };
                    GameStartTimer.Start();
                    Log.Debug("current game check flow start");
                    // Heartbeat, flow and game-start reports on the timers built above.
                    PingNodeRestfulAPI(currentAccBIContext, biExposeSite, biAppPage, biAreaType);
                }

                // The current super-mode flag is copied to the view model for bindings.
                IsSuperMode = AppHelper.IsSuperMode;
            }
            else
            {
                // Failure path: the status is set to Error, and the service status, when present,
                // picks the error type and message.
                GameAccStatus = AccStatus.Error;
                Log.Information($"current  game {CurrentAccGame.Name}  acc  failed");

                var ei = new AppErrInfo();
                if (acc_service_status.Status != null)
                {
                    // Only NetFilterStatus values are mapped. A status of any other type leaves ei
                    // empty and sends no message before StopAcc.
                    if (acc_service_status.Status.GetType() == typeof(NetFilterStatus))
                    {
                        switch ((NetFilterStatus)acc_service_status.Status)
                        {
                            case NetFilterStatus.CertificateError:
                                ei = new AppErrInfo
                                {
                                    ErrType = AppErrType.CertificateError,
                                    ErrMsg = "驱动证书无法识别 win7请安装 kb3033929 系统补丁."
                                };
                                SendMsg(new(CurrentAccGame, CurrentNodeInfo, ei.ErrMsg, GameAccStatus,
                                    0));
                                break;
                            case NetFilterStatus.FileMissing:
                                ei = new AppErrInfo
                                {
                                    ErrType = AppErrType.FileMissing,
                                    ErrMsg = "加速文件丢失请重新安装客户端."
                                };
                                SendMsg(new(CurrentAccGame, CurrentNodeInfo, ei.ErrMsg, GameAccStatus,
                                    0));
                                break;
                            case NetFilterStatus.NotFoundNetfilter:
                                ei = new AppErrInfo
                                {
                                    ErrType = AppErrType.NotFoundNetfilter,
                                    ErrMsg = "加速服务启动失败,请(重启)电脑并关闭杀毒软件或系统防火墙."
                                };
                                SendMsg(new(CurrentAccGame, CurrentNodeInfo, ei.ErrMsg, GameAccStatus,
                                    0));
                                break;
                            case NetFilterStatus.SystemErrNotFoundPath:
                                ei = new AppErrInfo
                                {
                                    ErrType = AppErrType.SystemErrNotFoundPath,
                                    ErrMsg = "系统找不到加速服务路径启动失败,请(重启)电脑并关闭杀毒软件或系统防火墙."
                                };
                                SendMsg(new(CurrentAccGame, CurrentNodeInfo, ei.ErrMsg, GameAccStatus,
                                    0));
                                break;
                            case NetFilterStatus.NetFilterConflict:

                                ei = new AppErrInfo
                                {
                                    ErrType = AppErrType.NetFilterConflict,
                                    ErrMsg = "检测到其它加速服务正在运行，请停止其它加速工具后重试."
                                };
                                SendMsg(new(CurrentAccGame, CurrentNodeInfo, ei.ErrMsg, GameAccStatus, 0));

                                break;
                            case NetFilterStatus.NetFilterLEConflict:
                                ei = new AppErrInfo
                                {
                                    ErrType = AppErrType.NetFilterLenovoConflict,
                                    ErrMsg = "检测到联想smart服务占用加速服务，请停止后重试."
                                };
                                SendMsg(new(CurrentAccGame, CurrentNodeInfo, ei.ErrMsg, GameAccStatus, 0));

                                break;
                            default:
                                ei = new AppErrInfo
                                {
                                    ErrType = AppErrType.Unknown,
                                    ErrMsg = "未知异常"
                                };
                                SendMsg(new(CurrentAccGame, CurrentNodeInfo, "加速失败,请查看日志.", GameAccStatus,
                                    0));
                                break;
                        }
                    }
                }
                else
                {
                    ei = new AppErrInfo
                    {
                        ErrType = AppErrType.Unknown,
                        ErrMsg = "未知异常"
                    };
                    SendMsg(new(CurrentAccGame, CurrentNodeInfo, "加速失败,请查看日志.", GameAccStatus, 0));
                }

                // StopAcc runs before the Android auto-start handler hears about the failure.
                StopAcc(CurrentAccGame, CurrentNodeInfo, CurrentAccArea, ei, true);
                if (CurrentAccDeviceType == AccDeviceType.android && AutoStartGame)
                {
                    AccEndEvent?.Invoke(false);
                }
            }
        }
        catch (Exception e)
        {
            Log.Logger.Error(e, MethodBase.GetCurrentMethod()?.Name);
            // The same reset as the other failures, but the AppErrInfo passed to StopAcc carries
            // no type or message; the exception appears only in the log.
            GameAccStatus = AccStatus.Error;
            SendMsg(new(CurrentAccGame, CurrentNodeInfo, "加速失败,请查看日志.", GameAccStatus, 0));
            StopAcc(CurrentAccGame, CurrentNodeInfo, CurrentAccArea, new AppErrInfo(), true);
        }
    }
}
