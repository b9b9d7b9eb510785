/*
 * Runs two timer-driven jobs for the current acceleration session. The ping timer's handler
 * measures node latency and proxy probe delays and, for a NetFilter service, traffic since the
 * previous tick. It posts a heartbeat and an optional flow event, updates the delay text on the UI
 * thread and starts the timer again. The game-start timer's handler polls traffic until a
 * threshold or a tick limit is reached, then stops and posts one start event. Both handlers read
 * the view model's current game, node and service state on each tick, so they report whatever is
 * current when they fire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using op.AcceleService;
using op.AcceleService.Model;
using op.Extension;
using op.MVVM;
using op.MVVM.Model;
using op.UI.Converter;
using opaccelerlib;
using opaccelerlib.Extension;
using opaccelerlib.NetService.Model;
using opaccelerlib.OpLog;
using opaccelerlib.OpLog.Model;
using opaccelerlib.Utils;
using Serilog;

namespace opacceler.MVVM
{
    public partial class OPAccServiceViewModel : ObservableObject
    {
        #region PingNodeRestfulAPI

        /// <summary>
        /// Each call attaches another handler to both timers, so calling it more than once makes
        /// every tick run each attached handler. The BI arguments are captured for the start
        /// report.
        /// </summary>
        private void PingNodeRestfulAPI(BIContextEntity currentAccBIContext, string biExposeSite, BIAppPage biAppPage, BIAreaType biAreaType)
        {
            // One PingHelper is created per call and reused by every tick of the handler below.
            var ping = new PingHelper();

            PingNodeTimer.Elapsed += (o, s) =>
            {
                // An interval of 1 marks the first tick. Switching it to 120000 ms makes later
                // heartbeats come every two minutes, and that interval is also sent with the
                // events and used for the rate below.
                if (PingNodeTimer?.Interval == 1)
                {
                    PingNodeTimer.Interval = 120000;
                }

                RelayEntity pingResult = ping.GetPing(CurrentNodeInfo?.IP, "9100", CurrentNodeInfo?.Port.ToString(), 4, 1000, PingProtocol.Tcp);
                // Clamps the average for display. 120 becomes 50, any negative value becomes 51,
                // and 35 stays 35, so delay is never negative after this line.
                long delay = pingResult.Average > 50 ? 50 : pingResult.Average < 0 ? 51 : pingResult.Average;

                // Elapsed acceleration time goes in milliseconds, cast to int, and the stopwatch
                // time goes in whole seconds.
                var gameAcc = new BIGameAcc(CurrentAccGame, CurrentNodeInfo, "running", CurrentAccArea, true, "",
                    (int)accTimeWatch?.ElapsedMilliseconds, stopWatch.ElapsedMilliseconds / 1000, 0);
                // The heartbeat is always the first event. A flow event may be appended later in
                // the tick.
                var events = new List<VoEvent> { new GameBeat(gameAcc, PingNodeTimer.Interval) };

                // Both probe delays stay empty strings when no probe runs, and they are sent that
                // way.
                string gameDelay = "";
                string downloadDelay = "";

                // An exact type comparison, so a subclass of NetFilter would take neither branch
                // here.
                if (CurrentAccService.GetType() == typeof(NetFilter))
                {
                    var netFilter = CurrentAccService as NetFilter;
                    if (CurrentNodeInfo != null && !CurrentNodeInfo.DetectUrl.IsNullOrWhiteSpace())
                    {
                        // Probes the game node's detect URL through the local SOCKS5 endpoint from
                        // the game node config, and keeps the result as text.
                        gameDelay = new Socks5DetectionHelper(netFilter.NF.netFilterConfig.GameNodeConfig.Local,
                            netFilter.NF.netFilterConfig.GameNodeConfig.Local_Port).Probe(CurrentNodeInfo.DetectUrl, 1).ToString();
                        Log.Debug("game node delay-> " + gameDelay);
                    }
                    else
                    {
                        Log.Debug("game node detecturl-> null");
                    }

                    if (CurrentDLNodeInfo != null && !CurrentDLNodeInfo.DetectUrl.IsNullOrWhiteSpace())
                    {
                        // The download probe needs the separate site node config. Without it, only
                        // a debug line is written.
                        if (netFilter.NF.netFilterConfig.SiteNodeConfig != null)
                        {
                            downloadDelay = new Socks5DetectionHelper(netFilter.NF.netFilterConfig.SiteNodeConfig.Local,
                                netFilter.NF.netFilterConfig.SiteNodeConfig.Local_Port).Probe(CurrentDLNodeInfo.DetectUrl, 1).ToString();
                            Log.Debug("download node delay-> " + downloadDelay);
                        }
                        else
                        {
                            Log.Debug("node config -> null");
                        }
                    }
                    else
                    {
                        Log.Debug("download node detecturl-> null");
                    }
                }
                else if (CurrentAccService.GetType() == typeof(WebHook))
                {
                    var webHook = CurrentAccService as WebHook;
                    if (CurrentDLNodeInfo != null && !CurrentDLNodeInfo.DetectUrl.IsNullOrWhiteSpace())
                    {
                        downloadDelay = new Socks5DetectionHelper("127.0.0.1", webHook.CurrentConfig.localPort)
                            .Probe(CurrentDLNodeInfo.DetectUrl, 1).ToString();
                        Log.Debug("download node delay-> " + downloadDelay);
                    }
                    else
                    {
                        Log.Debug("download node detecturl-> null");
                    }
                }

                if (CurrentAccService is NetFilter accNetFilter)
                {
                    GameFlowInfo flow = accNetFilter.NF.CurrentGameFlowInfo;
                    if (flow == null)
                    {
                        // With no flow snapshot, the tick ends here, before any event is posted or
                        // the UI is updated.
                        return;
                    }

                    long currentTotalFlow;
                    long currentRateFlow;
                    long currentGameFlow;
                    long currentDownloadFlow;
                    long currentLimitFlow;

                    // On the first tick there is no earlier snapshot, so the interval values are
                    // the full counters since the start.
                    if (HistoricalFlowInfo == null)
                    {
                        currentTotalFlow = flow.GetTotalFlow();
                        currentRateFlow = flow.GetTotalFlow();
                        currentGameFlow = flow.GetProcessFlow();
                        currentDownloadFlow = flow.GetDlProcessFlow();
                        currentLimitFlow = flow.GetLimitFlow();
                    }
                    else
                    {
                        // Later ticks send only the growth since the snapshot stored at the end of
                        // the previous tick.
                        currentRateFlow = flow.GetTotalFlow() - HistoricalFlowInfo.TotalFlow;
                        currentTotalFlow = flow.GetTotalFlow() - HistoricalFlowInfo.TotalFlow;
                        currentGameFlow = flow.GetProcessFlow() - HistoricalFlowInfo.Game_Flow;
                        currentDownloadFlow = flow.GetDlProcessFlow() - HistoricalFlowInfo.Download_Flow;
                        currentLimitFlow = flow.GetLimitFlow() - HistoricalFlowInfo.Limit_Flow;
                    }

                    // Negative deltas are floored to 0, and bytes become whole megabytes by
                    // integer division. For example, 5,242,880 bytes gives 5 and 3,145,729 bytes
                    // gives 3.
                    currentTotalFlow = (int)(Math.Max(currentTotalFlow, 0) / 1024 / 1024);
                    currentGameFlow = (int)(Math.Max(currentGameFlow, 0) / 1024 / 1024);
                    currentDownloadFlow = (int)(Math.Max(currentDownloadFlow, 0) / 1024 / 1024);
                    currentLimitFlow = (int)(Math.Max(currentLimitFlow, 0) / 1024 / 1024);
                    long totalFlow = (int)(Math.Max(flow.GetTotalFlow(), 0) / 1024 / 1024);
                    long totalGameFlow = (int)(Math.Max(flow.GetProcessFlow(), 0) / 1024 / 1024);
                    long totalDownloadFlow = (int)(Math.Max(flow.GetDlProcessFlow(), 0) / 1024 / 1024);
                    long totalLimitFlow = (int)(Math.Max(flow.GetLimitFlow(), 0) / 1024 / 1024);

                    // Stores raw byte counters, not megabytes, so the next tick's subtraction
                    // works in bytes.
                    HistoricalFlowInfo = new HistoricalFlowInfo
                    {
                        TotalFlow = flow.GetTotalFlow(),
                        Download_Flow = flow.GetDlProcessFlow(),
                        Game_Flow = flow.GetProcessFlow(),
                        Limit_Flow = flow.GetLimitFlow()
                    };

                    // The rate uses the interval delta in whole KB, divided by the interval in
                    // seconds and multiplied by 8. For example, 15360 KB over 120000 ms gives
                    // 15360 / 120 * 8 = 1024.
                    double currentRateKb = (int)(Math.Max(currentRateFlow, 0) / 1024);
                    int currentRate = (int)(currentRateKb / (PingNodeTimer?.Interval / 1000) * 8);

                    var flowEvent = new GameFlowEvent(CurrentAccGame?.ID.ToString(), CurrentAccGame?.Name, CurrentNodeInfo?.IP, CurrentAccArea,
                        totalFlow, totalGameFlow, totalDownloadFlow, totalLimitFlow,
                        currentTotalFlow, currentGameFlow, currentDownloadFlow, currentLimitFlow,
                        PingNodeTimer.Interval, currentRate, downloadDelay, gameDelay, CurrentNodeInfo?.RegionReal);

                    // The long traffic line is only logged in super mode.
                    if (opaccelerlib.AppHelper.IsSuperMode)
                    {
                        Log.Logger.Debug($"current_total_rate ->{currentRate}total_traffic->{totalFlow} total_game_traffic->{totalGameFlow} total_download_traffic->{totalDownloadFlow} total_limit_traffic->{totalLimitFlow}current_total_traffic->{currentTotalFlow} current_game_traffic->{currentGameFlow} current_download_traffic-> {currentDownloadFlow} current_limit_traffic->{currentLimitFlow} game_id->{CurrentAccGame?.ID} game_name->{CurrentAccGame?.Name} node_ip->{CurrentNodeInfo?.IP} node_area->{CurrentAccArea}");
                    }

                    events.Add(flowEvent);
                }

                // Posts the heartbeat, plus the flow event when one was built.
                OPLogHelper.PostOpLogs(events, ViewModelLocator.UserInfoVM.UserInfo, false, true);

                // Property changes are marshalled to the UI thread. Packet loss is always shown as
                // 0% on this path.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (delay < 0)
                    {
                        CurrentDelay = "--";
                        LossPacket = "--";
                        return;
                    }

                    CurrentDelay = $"{delay}ms";
                    LossPacket = "0%";
                }, true);

                // Logs the raw ping average, not the clamped display value.
                Log.Logger.Information($"game -> {CurrentAccGame.Name} ip-> {CurrentNodeInfo?.IP.FormatIP()} delay -> {pingResult.Average}");
                PingNodeTimer?.Start();
            };

            // The counter is captured by the closure, so it persists across ticks of this handler.
            int checkGameTimes = 0;
            GameStartTimer.Elapsed += (o, s) =>
            {
                // A web-mode service (WebHook) counts no game flow, so flow is null then.
                GameFlowInfo flow = (CurrentAccService as NetFilter)?.NF.CurrentGameFlowInfo;
                // Flow is in KB here. If flow is null, accFlow is null, every comparison with 50
                // is false, and the start is reported as failed on the fifth tick.
                long? accFlow = (flow?.TotalInBytes + flow?.TotalOutBytes) / 1024;
                // Web-hook traffic is added only when it is positive. When it is null or 0, the
                // total is the NetFilter value alone.
                long? webFlow = CurrentWebHookService?.TotalFlow();
                long? totalFlow = accFlow;
                if (webFlow > 0)
                {
                    webFlow = webFlow / 1024;
                    totalFlow = accFlow + webFlow;
                }

                // The logged tick count is 1-based.
                Log.Debug($"current game acc flow->{accFlow} web flow->{webFlow ?? 0} total flow->{totalFlow} checkgameTimes->{checkGameTimes + 1}");

                // The start is reported once traffic passes 50 KB, or on the fifth tick (counter
                // 4) whatever the traffic.
                if (checkGameTimes == 4 || totalFlow > 50)
                {
                    // Stopping first means the start event is reported once.
                    GameStartTimer.Stop();
                    OPGameInfo gameInfo = CurrentAccGame;
                    LocalGameInfo localGameInfo = ViewModelLocator.LocalGameVM.GetLocalGameInfo(gameInfo.ID.ToString());
                    // A path from the local game info wins, and otherwise the game's own path is
                    // used. The flag says "是" only when the local path is set.
                    bool hasLocalPath = !localGameInfo.Path.IsNullOrWhiteSpace();
                    string gamePath = hasLocalPath ? localGameInfo.Path : gameInfo.GetGamePath();
                    string isPathSet = hasLocalPath && !string.IsNullOrWhiteSpace(gamePath) ? "是" : "否";
                    string isPathNotSet = isPathSet == "是" ? "否" : "是";
                    // Inland 0 maps to overseas and 1 maps to inland, and any other value leaves
                    // the area empty.
                    string area = gameInfo.Inland == 0
                        ? BIArea.Overseas.GetDescription()
                        : gameInfo.Inland == 1
                            ? BIArea.Inland.GetDescription()
                            : "";
                    // "No" means some local game entry shares this game's package name.
                    BIIsResultNull isResultNull = ViewModelLocator.LocalGameVM.LocalGameInfoSource.Any(t => t.PackageName == gameInfo.PackageName)
                        ? BIIsResultNull.No
                        : BIIsResultNull.Yes;
                    // The counter here is at most 4, so success depends on traffic. For example,
                    // tick two with 80 KB succeeds, but tick five with 30 KB fails.
                    bool isStarted = checkGameTimes <= 4 && totalFlow > 50;

                    var importInfo = new BIGameStartImportInfo(currentAccBIContext.StartActionType, currentAccBIContext.CurrentAppPage, biExposeSite);
                    string startStatus = isStarted
                        ? BIStartStatus.Success.GetDescription()
                        : BIStartStatus.Fail.GetDescription();
                    // On success, the status type is derived from the counter, so an earlier tick
                    // can map to a different status.
                    string startStatusType = isStarted
                        ? BusinessObjectConverters.GetCurrentStatus(checkGameTimes).GetDescription()
                        : BIGameStartStatusType.Fail.GetDescription();

                    // Several fields are sent as fixed "0" or empty values, and the node IP is
                    // read from the locator's service view model.
                    OPLogHelper.PostOpLog(new GameStartEvent(importInfo,
                            biAppPage.GetDescription(),
                            biAreaType.GetDescription(),
                            biExposeSite,
                            gameInfo.ExposeSort,
                            gamePath,
                            isPathSet,
                            isPathNotSet,
                            isResultNull.GetDescription(),
                            startStatus,
                            "",
                            gameInfo.Name,
                            gameInfo.PackageName,
                            BIGameTerminal.PC.GetDescription(),
                            area,
                            "",
                            gameInfo.ID,
                            "0",
                            "0",
                            "0",
                            ViewModelLocator.AccServiceVM.CurrentNodeInfo?.IP,
                            startStatusType),
                        ViewModelLocator.UserInfoVM?.UserInfo, false, true);
                }

                // Incremented after each tick, including the one that reports.
                checkGameTimes++;
            };
        }

        #endregion
    }
}
