/*
 * Handles the stop side of acceleration on the view model: it chooses and starts the HTTP web hook
 * node, refreshes game details, turns status events into UI actions, tears an acceleration down,
 * and retries failed starts by switching accelerator modes. Status changes are posted as
 * AccelerateEventArgs through SendMsg, which runs GameAccMessage on the UI thread; this matters
 * because StopAcc runs on a thread-pool task started by Stop, and Breaker can call StopAcc
 * directly. The methods share CurrentAccGame, CurrentNodeInfo, CurrentAccMode, GameAccStatus,
 * StopAccTask and the breaker counters, so the order in which they change these fields decides
 * what each event reports.
 */
using opaccelerlib.OpLog;
using CommunityToolkit.Mvvm.ComponentModel;

using opaccelerlib;
using op.AcceleService;
using System.Reflection;
using opaccelerlib.OpLog.Model;
using op.MVVM;
using op.MVVM.Model;
using op.MVVM.Model.Enum;
using System;
using op.AcceleService.Event;
using System.Collections.Generic;
using opaccelerlib.NetService.Model;

using System.Diagnostics;
using op.Extension;
using System.Threading;
using System.Threading.Tasks;
using op.AcceleService.Model;
using System.Linq;
using opaccelerlib.HostFileEditor;
using opaccelerlib.NetService;
using opaccelerlib.Extension;
using Serilog;
using System.Runtime.Versioning;
using System.Diagnostics.CodeAnalysis;

namespace opacceler.MVVM
{
    public partial class OPAccServiceViewModel : ObservableObject
   
    {
        /// <summary>
        /// Picks the hook node in rising priority: CurrentDLNodeInfo by default, then
        /// CurrentNodeInfo when NodeFillSite or PlayToPage is 1, then CurrentCfDownloadNodeInfo
        /// whenever it is set. OpenWebHook is set true only after a successful Start without the
        /// system proxy, and false when the system proxy is in use.
        /// </summary>
        private void SiteNodeAcc(string deviceId, bool useLocalSystemProxy, bool local_close_acc)
        {
            // defSetting may be null; the ?. comparisons then read as "not 1", so only PlayToPage
            // can switch to the game node.
            var defSetting = CurrentAccGame.PCSpeedInfo.GetDefSetting();
            var hookNode = CurrentDLNodeInfo;
            if (defSetting?.NodeFillSite == 1 || CurrentAccGame.PCSpeedInfo.PlayToPage == 1)
            {
                Log.Logger.Information($"custom config game node fill site node: {CurrentDLNodeInfo?.IP.FormatIP()}:{CurrentDLNodeInfo?.Port} -> game node: {CurrentNodeInfo.IP.FormatIP()}:{CurrentNodeInfo.Port}");
                hookNode = CurrentNodeInfo;
            }
            if (CurrentCfDownloadNodeInfo != null)
            {
                hookNode = CurrentCfDownloadNodeInfo;
                Log.Logger.Information("found cf down fill site node");
            }

            if (hookNode != null && !local_close_acc)
            {
                if (!useLocalSystemProxy)
                {
                    Log.Logger.Information("use http proxy");
                    CurrentWebHookService = new WebHook();
                    // The last field joins a package name with the user Rid and deviceId as
                    // "package:rid,deviceId". Only NodeFillSite picks the game package, so a game
                    // node chosen through PlayToPage alone still sends the site package name.
                    var hookCfg = new WebHookConfig(hookNode?.IP,
                          hookNode.Port, hookNode.Key,
                           hookNode?.OutUP,
                           CurrentAccGame.PCSpeedInfo.SpeedUrl,
                           $"{((defSetting?.NodeFillSite == 1 ? GameCommonPackageName : SiteCommonPackageName))}:{ViewModelLocator.UserInfoVM.UserInfo?.Rid},{deviceId}",
                           hookNode.PluginName,
                           hookNode.PluginOption);
                    // If Start reports not started, execution falls through with OpenWebHook and
                    // CurrentWebHookService left unchanged.
                    if (CurrentWebHookService.Start(hookCfg).IsStart)
                    {
                        OpenWebHook = true;
                        return;
                    }
                }
                else
                {
                    OpenWebHook = false;
                    Log.Logger.Warning("use system proxy");
                    return;
                }
            }
            else
            {
                OpenWebHook = false;
                CurrentWebHookService = null;
                Log.Logger.Warning("http hook node is null");
            }
        }

        /// <summary>
        /// Returns true only when the request succeeds, OPRes.Code is 1 and GameInfo is non-null;
        /// only then is CurrentAccGame replaced. status stays -1 on a transport failure or a null
        /// GameInfo, and holds the server code otherwise, e.g. code 3 gives status 3 and false.
        /// </summary>
        public bool RefreshGameInfo(out int status)
        {
            try
            {
                Log.Logger.Information("game acc get game detail start");
                // An out parameter must be set before any return; -1 marks "no server code".
                status = -1;
                var netGame = new NetGameDetail(CurrentAccGame.ID);
                netGame.Fire();

                if (netGame != null && netGame.CurrentResponse?.IsSuccessful == true)
                {
                    if (netGame?.OPRes.Code == 1)
                    {
                        if (netGame?.GameInfo != null)
                        {
                            CurrentAccGame = netGame.GameInfo;
                            Log.Logger.Information("acc refresh game detail");
                            return true;
                        }
                    }
                    else
                    {
                        status = netGame.OPRes.Code;
                        Log.Logger.Information($"acc refresh game failed code->{status} msg-> {netGame.OPRes.Msg}");
                    }
                }
                else
                {
                    Log.Logger.Warning("get game detail failed");
                }
                return false;
            }
            finally
            {
                // Runs on every exit; there is no catch, so exceptions from the request still
                // reach the caller.
                Log.Logger.Information("game acc get game detail end");
            }

        }
        /// <summary>
        /// Runs on the UI thread through SendMsg. It is async void, so the catch below is the only
        /// place its errors are seen.
        /// </summary>
        private async void GameAccMessage(AccelerateEventArgs e)
        {

            try
            {
                switch (e.Status)
                {
                    case AccStatus.AccStarting:
                        {
                            // Jumps to the detail page only while starting, in progress 5 to 15
                            // inclusive and logged in; progress 10 jumps, 20 does not. Wifi-phone
                            // games go to GameDetailPage and PC games to PCGameDetailPage, each
                            // only if not already there.
                            if (CheckGameInfo && CurrentProgress >= 5 && CurrentProgress <= 15 && ViewModelLocator.UserInfoVM.LoginState == AccountState.Logged)
                            {
                                if (CurrentAccGame?.GameDevice == (int)AccDeviceType.PhoneWifi && ViewModelLocator.MainWinVM.CurrentPage != MainPage.GameDetailPage)
                                {
                                    ViewModelLocator.MainWinVM.MainPageJump(MainPage.GameDetailPage);
                                }
                                else if (ViewModelLocator.MainWinVM.CurrentPage != MainPage.PCGameDetailPage && CurrentAccGame?.GameDevice == (int)AccDeviceType.PC)
                                {
                                    ViewModelLocator.MainWinVM.MainPageJump(MainPage.PCGameDetailPage);
                                }
                            }
                            break;
                        }
                    case AccStatus.RUNNING:
                        {
                            // Last node, local game list and last-run game are recorded only when
                            // CheckGameInfo is set.
                            if (CheckGameInfo)
                            {
                                if (CurrentAccDeviceType == AccDeviceType.PC)
                                {
                                    // A PC game keeps its node with its area. An empty IP is
                                    // stored as "".
                                    ViewModelLocator.GameNodeVM.SetPcGameLastNode(CurrentAccGame, CurrentNodeInfo.IP ?? "", CurrentAccArea, CurrentNodeInfo.ID.ToString());
                                }
                                else if (_accOPNode != null)
                                {
                                    // An Android game keeps the major node the start chose.
                                    ViewModelLocator.GameNodeVM.SetOPGameLastNode(CurrentAccGame, _accOPNode);
                                }
                                ViewModelLocator.LocalGameVM.InsertLocalGameInfo(CurrentAccGame, 0);
                                // The game last accelerated, which the uninstaller's feedback names.
                                OPNetGlobalSetting.MK?.Set("last_run_game", CurrentAccGame.GetSerialization());
                            }
                            break;
                        }
                    case AccStatus.Error:
                        // Only this exact message text gets the dialog that opens a help page; any
                        // other error offers to open the log folder.
                        if (e.Message == "检测到联想smart服务占用加速服务，请停止后重试.")
                        {
                            await ViewModelLocator.MsgVM.ShowMsgWinAsync(e.Message,
                                               "", 
                                               "提示", true, "查看解决办法", "取消",
                                               () =>
                                               {
                                                   var url = "https://help.example/docx/smart-service-conflict";
                                                   Process.Start("explorer.exe", $"\"{url}\"");
                                               }, null)
                                               .ConfigureAwait(false);
                        }
                        else
                        {
                            await ViewModelLocator.MsgVM.ShowMsgWinAsync(e.Message, "", "提示", true, "打开日志目录", "取消",
                                () =>
                                {
                                    // Built from the current working directory, so it points
                                    // elsewhere if the process was started from another directory.
                                    var current_log_path = System.IO.Directory.GetCurrentDirectory() + "\\logs\\";
                                    // UseShellExecute lets the shell open a folder path instead of
                                    // treating it as an executable.
                                    Process.Start(new ProcessStartInfo($"\"{current_log_path}\"") { UseShellExecute = true });
                                })
                                .ConfigureAwait(false);
                        }
                        break;
                    case AccStatus.STOPPING:

                        // Returns to the home page only for PC games shown on the PC detail page,
                        // and only when the event asks to jump.
                        if (e.GameInfo.GameDevice == (int)AccDeviceType.PC && ViewModelLocator.MainWinVM.CurrentPage == MainPage.PCGameDetailPage && e.JumpPage)
                        {
                            ViewModelLocator.MainWinVM.MainPageJump(MainPage.HomePage, false);
                        }

                        break;

                }
            }
            catch (Exception ex) { Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name); }

        }

        /// <summary>
        /// Posts GameAccMessage to the UI dispatcher so callers on worker threads can report
        /// status. This catch covers only dispatching; handler errors are caught inside
        /// GameAccMessage.
        /// </summary>
        private void SendMsg(AccelerateEventArgs accelerateEvent)
        {
            try
            {
                opaccelerlib.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    this.GameAccMessage(accelerateEvent);
                });
            }
            catch (Exception ex)
            {

                Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
            }

        }
        /// <summary>
        /// Teardown order: reset progress, disable and dispose the four timers, mark STOPPING and
        /// notify, stop services for the mode, clear tagged hosts entries, move STOPPING to IDLE,
        /// post the PC end event, then AccDesInit. A null gameinfo returns before anything, leaving
        /// timers running.
        /// </summary>
        public void StopAcc(OPGameInfo gameinfo, GameNodeInfo node, String current_area, AppErrInfo err, bool jump_page = true)
        {
            try
            {
                if (gameinfo == null) return;


                // Measures how long the stop takes; the end event reports it in milliseconds.
                var sw = new Stopwatch();
                sw.Start();
                try
                {
                    CurrentProgress = 0;
                    stopWatch?.Stop();
                    if (PingNodeTimer != null)
                    {

                        if (PingNodeTimer.Enabled)
                        {
                            PingNodeTimer.Enabled = false;
                        }
                        PingNodeTimer?.Dispose();
                    }

                    if (TimeInfoTimer != null)
                    {
                        if (TimeInfoTimer.Enabled)
                        {
                            TimeInfoTimer.Enabled = false;
                        }
                        TimeInfoTimer?.Dispose();
                    }
                    if (UpdateGameInfoTimer != null)
                    {
                        if (UpdateGameInfoTimer.Enabled)
                        {
                            UpdateGameInfoTimer.Enabled = false;
                        }
                        UpdateGameInfoTimer?.Dispose();
                    }

                    if (GameStartTimer != null)
                    {
                        if (GameStartTimer.Enabled)
                        {
                            GameStartTimer.Enabled = false;
                        }
                        GameStartTimer?.Dispose();
                    }


                    // A stop during AccStarting keeps that status, so the later STOPPING-to-IDLE
                    // step and its "stopped" message do not happen. Any other status, including
                    // Error set by Breaker, becomes STOPPING.
                    if (GameAccStatus != AccStatus.AccStarting) GameAccStatus = AccStatus.STOPPING;
                    SendMsg(new AccelerateEventArgs(gameinfo, node, "加速停止中...", GameAccStatus, 0, jump_page));

                    // WFP stops both the accelerator service and the web hook, WEB only the
                    // accelerator service; any other or null mode stops neither here.
                    switch (CurrentAccMode?.Type)
                    {
                        case AccModeType.WFP:

                            CurrentAccService?.Stop();
                            CurrentWebHookService?.Stop();
                            break;
                        case AccModeType.WEB:
                            CurrentAccService?.Stop();
                            break;
                    }
                    try
                    {
                        // Only entries commented "op_game" are removed, and the file is saved only
                        // when one exists. A failure is logged and teardown goes on.
                        if (HostsFile.Instance.Entries.Any(x => x.Comment == "op_game"))
                        { 
                            var entries = HostsFile.Instance.Entries.Where(x => x.Comment == "op_game").ToList();
                            HostsFile.Instance.Entries.Remove(entries);
                            HostsFile.Instance.Save();
                        }
                    }
                    catch(Exception ex) 
                    {
                        Log.Logger.Error(ex,"clear host err");
                    }
                   


                    if (GameAccStatus == AccStatus.STOPPING)
                    {

                        GameAccStatus = AccStatus.IDLE;
                        // The IDLE event never asks for a page jump; only the earlier STOPPING
                        // event carries jump_page.
                        SendMsg(new AccelerateEventArgs(gameinfo, node, "加速停止", GameAccStatus, 0, false));

                    }
                    // Posted only for PC games with a non-null err whose ErrType is None, as Stop
                    // passes; stops from Breaker carry its error and post nothing.
                    if (gameinfo?.GameDevice == (int)AccDeviceType.PC && err != null && err.ErrType == AppErrType.None)
                    {
                        // Inland 0 maps to the domestic area, any other value to abroad.
                        var acc_area = gameinfo.Inland == 0 ? BIArea.Domestic.GetDescription() : BIArea.Abroad.GetDescription();
                        var stopArgs = new EndGameEvent(sw.ElapsedMilliseconds.ToString(),
                                                       node?.IP,
                                                       gameinfo.Name,
                                                       gameinfo.PackageName,
                                                       BIGameTerminal.PC.GetDescription(),
                                                       acc_area, "", gameinfo.ID);
                        OPLogHelper.PostOpLog(stopArgs, ViewModelLocator.UserInfoVM?.UserInfo, false, true);
                    }
                    AccDesInit();
                    Log.Logger.Information("acc stop");
                }
                catch (Exception ex)
                {
                    Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);

                    // On failure the status is forced to IDLE without an event, and AccDesInit is
                    // skipped.
                    GameAccStatus = AccStatus.IDLE;
                }

                sw.Stop();
            }
            catch (Exception ex) { Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name); }

        }

        /// <summary>
        /// Acts only while RUNNING; after the warning, Cancel aborts and any other answer stops.
        /// </summary>
        private async void CurrentPageStopAcc()
        {
            try
            {
                if (GameAccStatus == AccStatus.RUNNING)
                {
                    if (await ViewModelLocator.MsgVM.ShowMsgWinAsync("游戏加速中切换游戏加速可能导致当前游戏断线").ConfigureAwait(false) == MessageBoxResult.Cancel) return;

                    Stop();
                }

            }
            catch (Exception ex) { Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name); }

        }

        /// <summary>
        /// Same confirm-then-stop flow as CurrentPageStopAcc, used when minimizing to the taskbar.
        /// </summary>
        private async void MinimizeTaskbarStopAcc()
        {
            try
            {
                if (GameAccStatus == AccStatus.RUNNING)
                {
                    if (await ViewModelLocator.MsgVM.ShowMsgWinAsync("游戏加速中切换游戏加速可能导致当前游戏断线").ConfigureAwait(false) == MessageBoxResult.Cancel) return;

                    Stop();
                }
            }
            catch (Exception ex) { Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name); }
        }

        /// <summary>
        /// Waits for any earlier stop task before starting a new one so teardowns do not overlap.
        /// It is async void, so callers cannot await the stop; an exception rethrown by the earlier
        /// task is logged here.
        /// </summary>
        public async void Stop(bool jump_page = true)
        {
            try
            {

                if (StopAccTask != null)
                {
                    await StopAccTask;
                }
                // StopAcc runs on a thread-pool thread and reads the current game, node and area
                // when the task runs. Its ErrType None lets a PC stop post the end event.
                StopAccTask = Task.Factory.StartNew(() =>
                {
                    StopAcc(CurrentAccGame, CurrentNodeInfo, CurrentAccArea, new AppErrInfo() { ErrType = AppErrType.None }, jump_page);
                });

            }
            catch (Exception ex) { Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name); }

        }
        /// <summary>
        /// Before breakerThreshold, retries with retryMode; from the threshold on, it picks the
        /// first mode not in breakerTryList and then adds the current mode. With threshold T and
        /// modes WFP, WEB, current WFP: at T the empty list yields WFP again and WFP is listed;
        /// next WEB is picked; next WEB is picked again and listed; the following failure finds
        /// both listed and gives up.
        /// </summary>
        private void Breaker(AccModeEntity retryMode, AppErrInfo err)
        {

            try
            {
                // Breaker gives up only when every accelerator mode for the current device has
                // been added to breakerTryList. A game without modes (GetAccModes null) gives up
                // at the third failure, where there is no mode to switch to.
                var tryCount = breakerTryList.Count;
                var tryModeTotal = CurrentAccGame.GetAccModes(CurrentAccDeviceType)?.Count;
                if (tryCount == (tryModeTotal ?? 0) && breakerCounter >= breakerThreshold)
                {
                    GameAccStatus = AccStatus.Error;
                    // A blank ErrMsg is replaced by a generic "send the log to support" text.
                    SendMsg(new AccelerateEventArgs(CurrentAccGame, CurrentNodeInfo, err.ErrMsg.IsNullOrWhiteSpace() ? "加速失败请将日志反馈给客服" : err.ErrMsg, this.GameAccStatus, 0, false));

                    // Stops with this err; the end event is posted only if its ErrType is None.
                    StopAcc(CurrentAccGame, CurrentNodeInfo, CurrentAccArea, err, true);
                    Log.Logger.Warning("acc breaker over the limit");
                    return;
                }

                var tryMode = retryMode;
                if (breakerCounter >= breakerThreshold)
                {

                    // Chosen before the current mode is added, so the first switch can pick the
                    // mode that just failed.
                    tryMode = CurrentAccGame.GetAccModes(CurrentAccDeviceType).FirstOrDefault(x => !breakerTryList.Contains(x.Type));

                    if (CurrentAccMode != null && !breakerTryList.Contains(CurrentAccMode.Type)) breakerTryList.Add(CurrentAccMode.Type);
                }


                Log.Logger.Warning("acc breaker acc mode " + CurrentAccMode?.ModeName + " -> " + tryMode.ModeName);
                CurrentAccMode = tryMode;

                SendMsg(new AccelerateEventArgs(CurrentAccGame, CurrentNodeInfo, "已将模式切换为" + CurrentAccMode.Type.GetDescription() + "再次尝试", this.GameAccStatus, 0, false));
                // Counted after the switch, so the counter also grows with each mode change past
                // the threshold.
                breakerCounter++;
                // Blocks the calling thread for one second before restarting the service.
                Thread.Sleep(1000);
                StartAccService();
            }
            catch
            {
                // Forcing the counter to the threshold makes the next pass switch mode or give up
                // with an Unknown error.
                breakerCounter = breakerThreshold;
                Breaker(CurrentAccMode, new AppErrInfo() { ErrType = AppErrType.Unknown, ErrMsg = "熔断处未知异常" });
            }

        }
    }
}
