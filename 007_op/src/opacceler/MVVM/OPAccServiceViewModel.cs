/*
 * Holds the state of one game-acceleration session for a WPF panel and exposes the commands that
 * panel binds to. The state covers the game, its nodes, mode and area, the delay and elapsed-time
 * texts, and the traffic texts. Start is reached directly or through OPStart for Android games. It
 * resets per-session state with AccDesInit, waits for any pending stop task, handles an existing
 * system proxy for Android, and checks the game. It then copies the node and mode arguments and
 * times StartAccService, reporting progress through SendMsg. Traffic figures arrive through the
 * static NFController.GameFlowEvent, subscribed in the constructor, and become four text
 * properties. Per-game choices (history-node priority, closing site acceleration) are written to
 * the local game config through ViewModelLocator, and the history-node choice is read back on the
 * next Start.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Downloader;
using Newtonsoft.Json;
using op.AcceleService;
using op.AcceleService.Controller;
using op.AcceleService.Event;
using op.AcceleService.Model;
using op.MVVM;
using op.MVVM.Model;
using op.MVVM.Model.Enum;
using opaccelerlib;
using opaccelerlib.Extension;
using opaccelerlib.NetService.Enum;
using opaccelerlib.NetService.Model;
using opaccelerlib.OpLog;
using opaccelerlib.OpLog.Model;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace opacceler.MVVM
{
    [SupportedOSPlatform("windows")]
    public partial class OPAccServiceViewModel : ObservableObject
    {
        /// <summary>
        /// Start sets this to AccStarting at the beginning of a run, or to Error when no game is
        /// given. AccDesInit doesn't touch it, so it keeps the previous run's value until Start
        /// assigns it.
        /// </summary>
        private AccStatus _GameAccStatus;
        public AccStatus GameAccStatus
        {
            get { return _GameAccStatus; }
            set { SetProperty(ref _GameAccStatus, value); }
        }
        private OPGameInfo _CurrentAccGame;
        /// <summary>
        /// 当前加速的游戏
        /// </summary>
        public OPGameInfo CurrentAccGame
        {
            get { return _CurrentAccGame; }
            // The game-detail refresh runs on every assignment, even when SetProperty finds the
            // value unchanged and raises no PropertyChanged. So reassigning the same game, as
            // Start does, still makes GameDetailVM re-evaluate ShowsAccGame.
            set { SetProperty(ref _CurrentAccGame, value); ViewModelLocator.GameDetailVM.LastGameInfoChanged(nameof(GameDetailViewModel.ShowsAccGame)); }
        }
        private AccDeviceType _CurrentAccDeviceType;
        /// <summary>
        /// 当前加速的设备类型
        /// </summary>
        public AccDeviceType CurrentAccDeviceType
        {
            get { return _CurrentAccDeviceType; }
            set { SetProperty(ref _CurrentAccDeviceType, value); }
        }

        private AccModeEntity _CurrentAccMode;
        /// <summary>
        /// 当前加速模式
        /// </summary>
        public AccModeEntity CurrentAccMode
        {
            get { return _CurrentAccMode; }
            set { SetProperty(ref _CurrentAccMode, value); }
        }

        private GameNodeInfo _CurrentNodeInfo;
        /// <summary>
        /// 当前加速的节点
        /// </summary>
        public GameNodeInfo CurrentNodeInfo
        {
            get { return _CurrentNodeInfo; }
            set
            {
                SetProperty(ref _CurrentNodeInfo, value);
            }
        }

        private GameNodeInfo _CurrentDLNodeInfo;
        /// <summary>
        /// 当前加载器下载节点
        /// </summary>
        public GameNodeInfo CurrentDLNodeInfo
        {
            get { return _CurrentDLNodeInfo; }
            set { SetProperty(ref _CurrentDLNodeInfo, value); }
        }

        private GameNodeInfo _CurrentSNNodeInfo;
        /// <summary>
        /// 当前起送器节点
        /// </summary>
        public GameNodeInfo CurrentSNNodeInfo
        {
            get { return _CurrentSNNodeInfo; }
            set { SetProperty(ref _CurrentSNNodeInfo, value); }
        }

        private GameNodeInfo _CurrentCfDownloadNodeInfo;
        /// <summary>
        /// cf下载节点
        /// </summary>
        public GameNodeInfo CurrentCfDownloadNodeInfo
        {
            get { return _CurrentCfDownloadNodeInfo; }
            set { SetProperty(ref _CurrentCfDownloadNodeInfo, value); }
        }

        private string _CurrentAccArea;
        /// <summary>
        /// 当前加速的大区
        /// </summary>
        public string CurrentAccArea
        {
            get { return _CurrentAccArea; }
            set { SetProperty(ref _CurrentAccArea, value); }
        }

        private HistoricalFlowInfo _HistoricalFlowInfo;
        /// <summary>
        /// 历史用量信息
        /// </summary>
        public HistoricalFlowInfo HistoricalFlowInfo
        {
            get { return _HistoricalFlowInfo; }
            set { SetProperty(ref _HistoricalFlowInfo, value); }
        }

        private bool _DebugPanel;
        /// <summary>
        /// 加速调试面板
        /// </summary>
        public bool DebugPanel
        {
            get { return _DebugPanel; }
            set { SetProperty(ref _DebugPanel, value); }
        }
        /// <summary>
        /// Starts as true, and AccDesInit writes true back. Start then overwrites it with its
        /// checkGameInfo argument, so a start with checkGameInfo false begins with the panel
        /// hidden.
        /// </summary>
        private bool _ShowAccInfoPanel = true;
        /// <summary>
        /// 是否显示加速面板
        /// </summary>
        public bool ShowAccInfoPanel
        {
            get { return _ShowAccInfoPanel; }
            set { SetProperty(ref _ShowAccInfoPanel, value); }
        }
        /// <summary>
        /// The placeholders "--" and "00:00:00" are the same values AccDesInit writes back, so a
        /// reset panel reads like a fresh one. LossPacket is not among the values AccDesInit
        /// resets.
        /// </summary>
        private string _CurrentDelay = "--";
        /// <summary>
        /// 当前延时
        /// </summary>
        public string CurrentDelay
        {
            get { return _CurrentDelay; }
            set { SetProperty(ref _CurrentDelay, value); }
        }
        private string _LossPacket = "0%";
        /// <summary>
        /// 丢包率
        /// </summary>
        public string LossPacket
        {
            get { return _LossPacket; }
            set { SetProperty(ref _LossPacket, value); }
        }
        private string _CurrentAccTime = "00:00:00";
        /// <summary>
        /// 当前加速时间
        /// </summary>
        public string CurrentAccTime
        {
            get { return _CurrentAccTime; }
            set { SetProperty(ref _CurrentAccTime, value); }
        }
        /// <summary>
        /// Start reports 5 right after the reset and 10 just before StartAccService, passing the
        /// value inside each AccelerateEventArgs. AccDesInit does not reset it.
        /// </summary>
        private int _CurrentProgress;
        public int CurrentProgress
        {
            get { return _CurrentProgress; }
            set { SetProperty(ref _CurrentProgress, value); }
        }
        public IPAddress DefaultGateway { get; private set; }
        private Timer PingNodeTimer;
        private Timer TimeInfoTimer;
        private Timer UpdateGameInfoTimer;
        private Timer GameStartTimer;
        private Stopwatch stopWatch;
        WebHook _CurrentWebHookService;
        public WebHook CurrentWebHookService
        {
            get { return _CurrentWebHookService; }
            set { SetProperty(ref _CurrentWebHookService, value); }
        }

        private bool _OpenWebHook;
        public bool OpenWebHook
        {
            get { return _OpenWebHook; }
            set { SetProperty(ref _OpenWebHook, value); }
        }

        /// <summary>
        /// OPStart overwrites this on every call, including with null, so a handler from an earlier
        /// start is not kept.
        /// </summary>
        public AccEndDelegate AccEndEvent;
        /// <summary>
        /// Start loads this from the game's local config, and SetPriorityHistoryNode writes both
        /// this property and that config.
        /// </summary>
        private bool _PriorityHistoryNode;
        public bool PriorityHistoryNode
        {
            get { return _PriorityHistoryNode; }
            set
            {
                SetProperty(ref _PriorityHistoryNode, value);
            }
        }

        private bool _ShowPlatformTips;
        /// <summary>
        /// 是否显示加速平台的提示
        /// </summary>
        public bool ShowPlatformTips
        {
            get { return _ShowPlatformTips; }
            set { SetProperty(ref _ShowPlatformTips, value); }
        }

        private string _PlatformTips;
        /// <summary>
        /// 加速平台的提示
        /// </summary>
        public string PlatformTips
        {
            get { return _PlatformTips; }
            set { SetProperty(ref _PlatformTips, value); }
        }

        private bool _IsSuperMode;
        /// <summary>
        /// 加速当前的模式是否是加速器模式 预留
        /// </summary>
        public bool IsSuperMode
        {
            get { return _IsSuperMode; }
            set { SetProperty(ref _IsSuperMode, value); }
        }

        /// <summary>
        /// Only OPStart assigns this, from its auto_start argument, before it hands off to Start.
        /// </summary>
        public bool AutoStartGame { get; private set; }
        /// <summary>
        /// Start replaces this with a new Stopwatch on each run, so it measures only the most
        /// recent StartAccService call and no earlier time is added in.
        /// </summary>
        private Stopwatch accTimeWatch = new();
        int breakerCounter;
        const int breakerThreshold = 2;
        /// <summary>
        /// Start empties this before each StartAccService call, so mode entries from the previous
        /// run don't carry over.
        /// </summary>
        List<AccModeType> breakerTryList = new List<AccModeType>();
        /// <summary>
        /// When this is non-null, Start blocks on it before starting again, so a new session
        /// doesn't overlap the teardown of the last one.
        /// </summary>
        public Task StopAccTask { get; private set; }
        /// <summary>
        /// These constants are the initial values of GameCommonPackageName and
        /// SiteCommonPackageName.
        /// </summary>
        const string DefGameCommonPackageName = "com.win64.oppc.game.common";
        const string DefSiteCommonPackageName = "com.win64.oppc.site.common";
        //加速平台配置中的公共包
        private string _GameCommonPackageName = DefGameCommonPackageName;
        public string GameCommonPackageName
        {
            get { return _GameCommonPackageName; }
            set { SetProperty(ref _GameCommonPackageName, value); }
        }

        private string _SiteCommonPackageName = DefSiteCommonPackageName;
        public string SiteCommonPackageName
        {
            get { return _SiteCommonPackageName; }
            set { SetProperty(ref _SiteCommonPackageName, value); }
        }

        private string _GameFlowFormatInfo;
        /// <summary>
        /// 游戏流量信息
        /// </summary>
        public string GameFlowFormatInfo
        {
            get { return _GameFlowFormatInfo; }
            set { SetProperty(ref _GameFlowFormatInfo, value); }
        }

        private string _DlFlowFormatInfo;
        /// <summary>
        /// 下载器流量信息
        /// </summary>
        public string DlFlowFormatInfo
        {
            get { return _DlFlowFormatInfo; }
            set { SetProperty(ref _DlFlowFormatInfo, value); }
        }

        private string _LimitFlowFormatInfo;
        /// <summary>
        /// 限制流量信息
        /// </summary>
        public string LimitFlowFormatInfo
        {
            get { return _LimitFlowFormatInfo; }
            set { SetProperty(ref _LimitFlowFormatInfo, value); }
        }

        private string _TotalFlowFormatInfo;
        /// <summary>
        /// 总流量信息
        /// </summary>
        public string TotalFlowFormatInfo
        {
            get { return _TotalFlowFormatInfo; }
            set { SetProperty(ref _TotalFlowFormatInfo, value); }
        }

        private NetType _IsWLAN;
        /// <summary>
        /// 是否用WiFi 此作为加速时wifi 判断策略 0是未知 1是WiFi 2是移动
        /// </summary>
        public NetType IsWLAN
        {
            get { return _IsWLAN; }
            set { SetProperty(ref _IsWLAN, value); }
        }

        public string _PcDownloadProgress;
        /// <summary>
        /// pc下载服务下载文件的进度显示
        /// </summary>
        public string PcDownloadProgress
        {
            get { return _PcDownloadProgress; }
            set { SetProperty(ref _PcDownloadProgress, value); }
        }

        /// <summary>
        /// 辅助服务游戏依赖数据
        /// </summary>
        public OPPackDependentInfo GameDependentInfo { get; set; }

        /// <summary>
        /// 当前选择的服务
        /// </summary>
        public IAccService CurrentAccService { get; private set; }

        public ICommand StopAccCommand { get; set; }
        public ICommand WebHookCheckedCommand { get; set; }
        public ICommand WebHookUnCheckedCommand { get; set; }
        public ICommand OpenPriorityHistoryNodeCommand { get; set; }
        public ICommand ClosedPriorityHistoryNodeCommand { get; set; }
        public ICommand JumpGameSiteCommand { get; set; }
        public ICommand TestSetLimitCommand { get; set; }
        public ICommand DebugPanelShowCommand { get; set; }
        public ICommand NoticeMiddleClickCommand { get; set; }
        public ICommand NoticeBottomClickCommand { get; set; }
        public ICommand NoticeTopClickCommand { get; set; }
        /// <summary>
        /// 最小化畅玩面板后，显示一个加速状态面板显示，通过命令停止加速
        /// </summary>
        public ICommand AccStatusStopCommand { get; set; }
        /// <summary>
        /// 展开关闭加速信息面板
        /// </summary>
        public ICommand AccPanelShowCommand { get; set; }

        public ICommand SelectAccNodeCommand { get; set; }

        /// <summary>
        /// Start copies its checkGameInfo argument here. While it is false, AccPanelShow ignores
        /// clicks entirely.
        /// </summary>
        private bool _CheckGameInfo = true;
        /// <summary>
        /// 是否检查游戏信息
        /// </summary>
        public bool CheckGameInfo
        {
            get { return _CheckGameInfo; }
            set { SetProperty(ref _CheckGameInfo, value); }
        }

        /// <summary>
        /// AccDesInit resets this to false on every start. Only the Android proxy prompt in Start
        /// sets it to true, when the user cancels closing the system proxy.
        /// </summary>
        public bool UseLocalSystemProxy { get; private set; }
        /// <summary>
        /// Everything runs inside one try, so an exception while creating any command skips the
        /// later steps, including the traffic subscription, and is only logged.
        /// </summary>
        public OPAccServiceViewModel()
        {
            try
            {
                // In the WPF designer the constructor returns before creating commands or
                // subscribing to the static traffic event.
                if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                    return;

                StopAccCommand = new RelayCommand(CurrentPageStopAcc);
                AccStatusStopCommand = new RelayCommand(MinimizeTaskbarStopAcc);
                WebHookCheckedCommand = new RelayCommand<object>(WebHookChecked);
                WebHookUnCheckedCommand = new RelayCommand<object>(WebHookUnchecked);
                OpenPriorityHistoryNodeCommand = new RelayCommand(() => SetPriorityHistoryNode(true));
                ClosedPriorityHistoryNodeCommand = new RelayCommand(() => SetPriorityHistoryNode(false));
                JumpGameSiteCommand = new RelayCommand(JumpGameSite);
                AccPanelShowCommand = new RelayCommand(AccPanelShow);
                SelectAccNodeCommand = new RelayCommand(SelectAccNode);
                DebugPanelShowCommand = new RelayCommand(() =>
                {
                    DebugPanel = !DebugPanel;
                });
                // A parameter whose text is "0" calls SetLimit("steam.exe", 200) on the NetFilter
                // service's NF. Any other parameter calls SetLimit with an empty name and 0.
                TestSetLimitCommand = new RelayCommand<object>((mode) =>
                {
                    if (mode.ToString() == "0")
                    {
                        ((CurrentAccService as NetFilter).NF).SetLimit("steam.exe", 200);
                    }
                    else
                    {
                        ((CurrentAccService as NetFilter).NF).SetLimit("", 0);
                    }
                });
                // The subscription is the last step, so the handler is attached only after every
                // command has been created.
                NFController.GameFlowEvent += NFController_GameFlowEvent;
            }
            catch (Exception ex)
            {
                Log.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        private void SelectAccNode()
        {
            try
            {
                // Passes "pc" to the game-detail node-selection command when the accelerated
                // game's device type is Windows, and "android" for any other device type.
                ViewModelLocator.GameDetailVM.SelectGameAreaNodeCommand.Execute(CurrentAccGame.GetDeviceType() == OPDeviceType.Windows ? "pc" : "android");
            }
            catch (Exception ex)
            {
                Log.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        private void AccPanelShow()
        {
            try
            {
                if (CheckGameInfo)
                {
                    // The ternary is true only when the main window is on GameDetailPage and the
                    // detail page shows the same game ID as the session. If both IDs are null,
                    // they compare equal and the panel toggles.
                    if ((ViewModelLocator.MainWinVM.CurrentPage != MainPage.GameDetailPage ? false :
                        ViewModelLocator.GameDetailVM.LastGameInfo?.ID == CurrentAccGame?.ID))
                    {
                        ShowAccInfoPanel = !ShowAccInfoPanel;
                    }
                    else
                    {
                        //跳转到详情 打开游戏信息所有者面板
                        Task.Run(async () =>
                        {
                            // The detail page is pointed at the accelerated game first, with the
                            // acceleration-panel expose site, so the page it then jumps to shows
                            // that game.
                            await ViewModelLocator.GameDetailVM.SetCurrentGameInfo(CurrentAccGame, BIExposeSite.游戏加速面板.GetDescription());
                            // A GameDevice equal to AccDeviceType.android picks the Android game
                            // page, and any other value picks the PC page.
                            ViewModelLocator.MainWinVM.MainPageJump(CurrentAccGame.GameDevice == (int)AccDeviceType.android ? MainPage.AndroidGamePage : MainPage.PCGamePage, true);
                            // The panel is forced open only if the detail page ended up on the
                            // accelerated game. Otherwise ShowAccInfoPanel is left as it was.
                            if (ViewModelLocator.GameDetailVM.LastGameInfo?.ID == CurrentAccGame?.ID)
                            {
                                ShowAccInfoPanel = true;
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        //网络流量
        private void NFController_GameFlowEvent(object sender, GameFlowEventArgs e)
        {
            // A null payload is dropped without touching any of the four texts.
            if (e.GameFlowInfo == null)
            {
                return;
            }

            // Each group turns a byte count and two speeds into value/unit pairs. The format
            // "0.##" keeps at most two decimals and drops trailing zeros, so 1.5 prints as "1.5",
            // 2.0 as "2" and 3.14159 as "3.14".
            var total_flow = e.GameFlowInfo.GetTotalFlow().GetByteUnit();
            var total_fmt_inspeed = e.GameFlowInfo.TotalInSpeed.GetByteSpeedUnit();
            var total_fmt_outspeed = e.GameFlowInfo.TotalOutSpeed.GetByteSpeedUnit();
            string fmt = $"下行：{total_fmt_inspeed.value:0.##} {total_fmt_inspeed.unitName} 上行：{total_fmt_outspeed.value:0.##} {total_fmt_outspeed.unitName} 总流量:{total_flow.value:0.##}{total_flow.unitName}";

            //进程网络信息
            var game_flow = e.GameFlowInfo.GetProcessFlow().GetByteUnit();
            var game_fmt_inspeed = e.GameFlowInfo.ProcessInSpeed.GetByteSpeedUnit();
            var game_fmt_outspeed = e.GameFlowInfo.ProcessOutSpeed.GetByteSpeedUnit();
            string game_fmt = $"下行：{game_fmt_inspeed.value:0.##} {game_fmt_inspeed.unitName} 上行：{game_fmt_outspeed.value:0.##} {game_fmt_outspeed.unitName} 总流量:{game_flow.value:0.##}{game_flow.unitName}";

            //下载器网络信息
            var dl_flow = e.GameFlowInfo.GetDlProcessFlow().GetByteUnit();
            var dl_fmt_inspeed = e.GameFlowInfo.DlProcessInSpeed.GetByteSpeedUnit();
            var dl_fmt_outspeed = e.GameFlowInfo.DlProcessOutSpeed.GetByteSpeedUnit();
            string dl_fmt = $"下行：{dl_fmt_inspeed.value:0.##} {dl_fmt_inspeed.unitName} 上行：{dl_fmt_outspeed.value:0.##} {dl_fmt_outspeed.unitName} 总流量:{dl_flow.value:0.##}{dl_flow.unitName}";

            //流量限制网络信息
            var limit_flow = e.GameFlowInfo.GetLimitFlow().GetByteUnit();
            var limit_fmt_inspeed = e.GameFlowInfo.LimitInSpeed.GetByteSpeedUnit();
            var limit_fmt_outspeed = e.GameFlowInfo.LimitOutSpeed.GetByteSpeedUnit();
            string limit_fmt = $"下行：{limit_fmt_inspeed.value:0.##} {limit_fmt_inspeed.unitName} 上行：{limit_fmt_outspeed.value:0.##} {limit_fmt_outspeed.unitName} 总流量:{limit_flow.value:0.##}{limit_flow.unitName}";

            // The texts reach the UI only when AppHelper.IsSuperMode is true. That is the
            // application-wide flag, not this view model's own IsSuperMode property. When it is
            // false, the strings are built and discarded.
            if (AppHelper.IsSuperMode)
            {
                // All four properties are assigned together inside one dispatcher callback, so the
                // panel never shows figures from two different events at once.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    GameFlowFormatInfo = game_fmt;
                    DlFlowFormatInfo = dl_fmt;
                    LimitFlowFormatInfo = limit_fmt;
                    TotalFlowFormatInfo = fmt;
                }, true);
            }
        }

        private void JumpGameSite()
        {
            try
            {
                // Nothing is launched when no game is being accelerated or its official site is
                // blank or whitespace.
                if (CurrentAccGame != null && !CurrentAccGame.OfficialSite.IsNullOrWhiteSpace())
                {
                    // Wrapping the address in double quotes passes it to explorer.exe as a single
                    // argument even if it contains spaces.
                    Process.Start("explorer.exe", '\"' + CurrentAccGame.OfficialSite + '\"');
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        private void WebHookUnchecked(object check)
        {
            try
            {
                // The webhook service is stopped only when one exists and reports IsRun.
                // Unchecking while it is idle doesn't call Stop.
                if (CurrentWebHookService?.IsRun ?? false)
                {
                    CurrentWebHookService?.Stop();
                }

                var local_game = ViewModelLocator.LocalGameVM.GetLocalGameInfo(CurrentAccGame?.ID.ToString());
                // The config is saved only when CloseSiteAcc is not already true, which avoids a
                // redundant write when the box is unchecked repeatedly.
                if (local_game?.CloseSiteAcc != true)
                {
                    local_game.CloseSiteAcc = true;
                    ViewModelLocator.LocalGameVM.SetLocalGameConfig(local_game);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// The panel's history-node box: kept in the accelerated game's setting, which the node choice of the game's
        /// next start reads.
        /// </summary>
        private void SetPriorityHistoryNode(bool priority)
        {
            // The bound property changes first, so the checkbox reflects the choice even though
            // the config write follows.
            PriorityHistoryNode = priority;
            var local_game = ViewModelLocator.LocalGameVM.GetLocalGameInfo(CurrentAccGame?.ID.ToString());
            local_game.PriorityHistoryNode = priority;
            ViewModelLocator.LocalGameVM.SetLocalGameConfig(local_game);
        }

        /// <summary>
        /// Puts the per-session values back to their starting defaults: the session's game, nodes,
        /// mode, flow info and area are emptied, and the panel texts, visibility and proxy flag
        /// return to their initial values. GameAccStatus, CurrentProgress, CurrentAccDeviceType,
        /// LossPacket and the webhook service are left alone. Setting CurrentAccGame to null also
        /// triggers the game-detail refresh in its setter.
        /// </summary>
        private void AccDesInit()
        {
            CurrentDelay = "--";
            CurrentAccTime = "00:00:00";
            CurrentAccGame = null;
            CurrentNodeInfo = null;
            CurrentAccMode = null;
            CurrentDLNodeInfo = null;
            CurrentCfDownloadNodeInfo = null;
            GameDependentInfo = null;
            CurrentSNNodeInfo = null;
            HistoricalFlowInfo = null;
            ShowAccInfoPanel = true;
            CurrentAccArea = "";
            UseLocalSystemProxy = false;
        }

        /// <summary>
        /// Entry point for mobile games. It stops any other emulator package that is running, then
        /// starts acceleration with AccDeviceType.android. The accModeEntity is passed on to Start,
        /// which sets it again after its reset.
        /// </summary>
        public async void OPStart(OPGameInfo gameInfo, bool auto_start, GameNodeInfo gameNode = null,
            GameNodeInfo dlNode = null, GameNodeInfo siNode = null, AccEndDelegate accEndEvent = null,
            AccModeEntity accModeEntity = null, bool checkGameInfo = true, OPPackDependentInfo dependentInfo = null)
        {
            try
            {
                AccEndEvent = accEndEvent;
                // When accModeEntity is null, the current mode is left unchanged here, and Start's
                // reset clears it afterwards.
                if (accModeEntity != null)
                    CurrentAccMode = accModeEntity;
                // Another emulator package is stopped only when one is running and its name
                // differs from this game's package. Restarting the same package leaves it running.
                if (!ViewModelLocator.AivmVM.CurrentRunPackageName.IsNullOrWhiteSpace() && ViewModelLocator.AivmVM.CurrentRunPackageName != gameInfo.PackageName)
                {
                    ViewModelLocator.AivmVM.StopApp(ViewModelLocator.AivmVM.CurrentRunPackageName);
                }
                AutoStartGame = auto_start;
                // Start is async void, so this await finishes once Start returns at its own first
                // await, not when acceleration is up. Start's failures are caught and logged
                // inside Start itself.
                await Task.Run(() => { Start(gameInfo, AccDeviceType.android, gameNode, dlNode, siNode, accModeEntity, checkGameInfo: checkGameInfo, dependentInfo: dependentInfo); }).ConfigureAwait(false);
            }
            catch (Exception ex) { Log.Error(ex, MethodBase.GetCurrentMethod().Name); }
        }

        /// <summary>
        /// 启动加速服务
        /// </summary>
        public async void Start(OPGameInfo gameInfo, AccDeviceType acc_type,
            GameNodeInfo gameNodeInfo = null, GameNodeInfo dlNode = null,
            GameNodeInfo siNode = null, AccModeEntity accModeEntity = null, string area = "", bool checkGameInfo = true, OPPackDependentInfo dependentInfo = null)
        {
            try
            {
                // Task.Factory.StartNew with an async lambda returns a Task<Task>; Unwrap makes this
                // await last until the whole start sequence ends, so its exceptions reach the catch
                // below.
                await Task.Factory.StartNew(async () =>
                {
                    // CurrentAccDeviceType is set before AccDesInit, which doesn't reset it.
                    ShowPlatformTips = false;
                    CurrentAccDeviceType = acc_type;
                    AccDesInit();
                    // ShowAccInfoPanel and CheckGameInfo come after the reset so that they
                    // override the true that AccDesInit restores.
                    ShowAccInfoPanel = checkGameInfo;
                    CheckGameInfo = checkGameInfo;

                    // The game is assigned this early so the first progress messages carry it. It
                    // is assigned again after the null check.
                    CurrentAccGame = gameInfo;

                    //开始加速
                    GameAccStatus = AccStatus.AccStarting;
                    CurrentProgress = 5;
                    SendMsg(new AccelerateEventArgs(CurrentAccGame, CurrentNodeInfo, "初始化加速...", GameAccStatus, CurrentProgress));
                    // Only Android sessions check the system proxy. A PC session skips the prompt,
                    // and UseLocalSystemProxy stays false.
                    if(acc_type == AccDeviceType.android)
                    {
                        var localPort = CurrentWebHookService?.CurrentConfig?.localPort;
                        var proxy_str = $"127.0.0.1:{localPort}";
                        if (!WebHook.IsCurrentAccProxySetting(proxy_str))
                        {
                            // The user is asked only when the system proxy does not already point
                            // at that local address and the proxy is switched on.
                            if (WebHook.GetSystemProxyStatus())
                            {
                                //检测到系统代理已经开启了，然后询问，选择是否关闭
                                var result = await ViewModelLocator.MsgVM.ShowMsgWinAsync("检测到系统代理已经开启是否关闭？", "", "提示", true, "确定", "取消", type: MsgBoxMsgType.system_proxy).ConfigureAwait(false);
                                // Cancel keeps the user's proxy and records that choice in
                                // UseLocalSystemProxy. Confirming closes the system proxy and
                                // leaves the flag false.
                                if (result == op.MVVM.MessageBoxResult.Cancel)
                                {
                                    UseLocalSystemProxy = true;
                                }
                                else
                                {
                                    UseLocalSystemProxy = false;
                                    WebHook.ClosedProxy();
                                }
                            }
                        }
                    }

                    var bi_context = ViewModelLocator.GameDetailVM.CurrentAccBIContext;
                    // Uses the context's ExposeString when it has non-blank text. Otherwise it
                    // uses the description of its ExposeSite enum value. The result feeds the
                    // start-event log on the failure path.
                    string expose_site = bi_context.ExposeString.IsNullOrWhiteSpace() ? bi_context.ExposeSite.GetDescription() : bi_context.ExposeString;
                    // The blocking wait runs on the thread that StartNew picked, not on the UI
                    // thread. The "cleaning up" message is sent before blocking, so the panel
                    // shows why the start is paused.
                    if (StopAccTask != null)
                    {
                        SendMsg(new AccelerateEventArgs(CurrentAccGame, CurrentNodeInfo, "正在清理上一次的加速...", GameAccStatus));
                        Task.WaitAll(StopAccTask);
                    }
                    // A missing game is detected only after the previous stop has finished. It
                    // reports Error, calls StopAcc with AppErrType.AccParameterLoss, posts a start
                    // event marked as missing parameters, and returns before any service is
                    // started.
                    if (gameInfo == null)
                    {
                        GameAccStatus = AccStatus.Error;
                        SendMsg(new AccelerateEventArgs(CurrentAccGame, CurrentNodeInfo, "加速游戏失败,加速参数缺失", GameAccStatus));
                        StopAcc(CurrentAccGame, CurrentNodeInfo, CurrentAccArea, new AppErrInfo() { ErrType = AppErrType.AccParameterLoss, ErrMsg = "加速游戏失败,加速参数缺失" }, true);

                        //大区加速BIcontext
                        OPLogHelper.PostOpLog(new GameStartEvent(
                           new BIGameStartImportInfo(
                               bi_context.StartActionType, bi_context.CurrentAppPage, expose_site
                               ),
                           ViewModelLocator.GameDetailVM.CurrentAccBIContext.CurrentAppPage.GetDescription(),
                           ViewModelLocator.GameDetailVM.CurrentAccBIContext.AreaType.GetDescription(),
                          expose_site,
                           "1", "", "否", "否", "否", BIStartStatus.加速器参数缺失.GetDescription(), "", CurrentAccGame?.Name, CurrentAccGame?.PackageName, "", "", "", CurrentAccGame?.ID ?? 0,
                           "0", "0", "0", CurrentNodeInfo?.IP, ""
                           ), ViewModelLocator.UserInfoVM?.UserInfo);
                        return;
                    }

                    // Reassigns the same game. SetProperty raises no change, but the setter runs
                    // its game-detail refresh again.
                    CurrentAccGame = gameInfo;
                    // Each node and mode argument overwrites the property only when it is
                    // non-null. Since AccDesInit just cleared them, a null argument leaves that
                    // property null for this run.
                    if (gameNodeInfo != null)
                    {
                        CurrentNodeInfo = gameNodeInfo;
                    }

                    if (siNode != null)
                        CurrentSNNodeInfo = siNode;

                    if (dlNode != null)
                        CurrentDLNodeInfo = dlNode;

                    if (accModeEntity != null)
                        CurrentAccMode = accModeEntity;

                    // The dependency info is copied as given, null included.
                    GameDependentInfo = dependentInfo;
                    // Restores the per-game history-node choice that SetPriorityHistoryNode saved
                    // during an earlier session.
                    PriorityHistoryNode = ViewModelLocator.LocalGameVM.GetLocalGameInfo(gameInfo.ID.ToString()).PriorityHistoryNode;

                    // CurrentAccArea takes the area argument, which defaults to an empty string,
                    // matching what AccDesInit wrote.
                    CurrentAccArea = area;

                    CurrentProgress = 10;
                    SendMsg(new AccelerateEventArgs(CurrentAccGame, CurrentNodeInfo, "正在准备加速中...", GameAccStatus, CurrentProgress));

                    // The breaker list is cleared and the stopwatch restarted right before
                    // StartAccService. The watch is stopped as soon as that call returns, so
                    // accTimeWatch holds how long the call took.
                    breakerTryList.Clear();
                    accTimeWatch = new Stopwatch();
                    accTimeWatch.Start();
                    StartAccService();
                    accTimeWatch.Stop();
                }).Unwrap();
            }
            catch (Exception ex)
            {
                Log.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }
    }
}
