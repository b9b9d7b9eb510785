/*
 * Drives the node selection window for the current game. On load it fetches the game's nodes,
 * groups them for display and preselects the first one. On confirm it stops any running
 * acceleration after the user agrees, closes the window and starts the game on the chosen node.
 * With Device "android" the one group is built from GameNodeVM.GetOPGameNodes' common nodes; with
 * "pc" each game area becomes a group filled by GetPcGameNodes. The only-run flag is read from
 * GameDetailVM.LocalGameInfo at construction and written back on close and on start, and clicks on
 * refresh and accelerate are posted as log events.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using opaccelerlib;
using opaccelerlib.NetService.Model;
using opaccelerlib.OpLog;
using opaccelerlib.OpLog.Model;
using op.MVVM.Model;
using op.OPWIN;
using op.UI.Command;
using op.UI.Toast;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using opaccelerlib.Extension;
using Serilog;
using op.MVVM.Model.Enum;
using op.Extension;
using op.UI.Converter;

namespace op.MVVM
{
    public class OPGameNodeSelectViewModel : ObservableObject
    {
        #region 声明属性

        /// <summary>
        /// GetNodes replaces the whole collection instead of editing it, so the view follows
        /// through GameNodeSource's change notice.
        /// </summary>
        private ObservableCollection<LocalOPGameSource> _GameNodeSource = new ObservableCollection<LocalOPGameSource>();

        public ObservableCollection<LocalOPGameSource> GameNodeSource
        {
            get => _GameNodeSource;
            set => SetProperty(ref _GameNodeSource, value, nameof(GameNodeSource));
        }

        /// <summary>
        /// Set by OPGameNodeChanged or defaulted to the first entry of the first group;
        /// CurrentGameAcc starts from it.
        /// </summary>
        private LocalOPGameInfo _CurrentGameNode;

        public LocalOPGameInfo CurrentGameNode
        {
            get => _CurrentGameNode;
            set => SetProperty(ref _CurrentGameNode, value, nameof(CurrentGameNode));
        }

        private OPGameInfo _CurrentOPGameInfo;

        public OPGameInfo CurrentOPGameInfo
        {
            get => _CurrentOPGameInfo;
            set => SetProperty(ref _CurrentOPGameInfo, value, nameof(CurrentOPGameInfo));
        }

        private bool _IsLoading = false;

        public bool IsLoading
        {
            get => _IsLoading;
            set => SetProperty(ref _IsLoading, value, nameof(IsLoading));
        }

        /// <summary>
        /// All four commands are wired in the constructor: load fetches nodes, close saves and
        /// closes, refresh logs the click and fetches again, and accelerate starts the chosen node.
        /// </summary>
        public ICommand WinLoadedCommand { get; set; }
        public ICommand WinCloseCommand { get; set; }
        public ICommand RefreshNodeCommand { get; set; }
        public ICommand CurrentGameAccCommand { get; set; }

        /// <summary>
        /// When Device is not pc, choosing only-run sends the start to GameDetailVM.OnlyRunGame
        /// instead of AndroidGameRun.
        /// </summary>
        private bool m_IsOnlyRunGame;

        public bool IsOnlyRunGame
        {
            get => m_IsOnlyRunGame;
            set => SetProperty(ref m_IsOnlyRunGame, value, nameof(IsOnlyRunGame));
        }

        /// <summary>
        /// Passed on as the exposure site in the BI context and to SetCurrentGameInfo.
        /// </summary>
        public string ExposeSite { get;  set; }

        /// <summary>
        /// "android" lists the game's node groups and starts it in the VM; "pc" lists each area of the PC game
        /// with its nodes and starts the PC acceleration on the picked area and node.
        /// </summary>
        public string Device { get; set; } = "android";

        #endregion

        #region 方法
        /// <summary>
        /// 构造函数
        /// </summary>
        public OPGameNodeSelectViewModel()
        {
            // The cast expects GameNodeVM.CurrentGameInfo to hold an OPGameInfo; any other type
            // throws here.
            CurrentOPGameInfo = (OPGameInfo)ViewModelLocator.GameNodeVM.CurrentGameInfo;

            WinLoadedCommand = new RelayCommand(WinLoaded);
            WinCloseCommand = new RelayCommand(WinClose);
            RefreshNodeCommand = new RelayCommand(RefreshNode);
            CurrentGameAccCommand = new RelayCommand(CurrentGameAcc);

            #region 接收区域或者节点选择
            // Assigning this shared command replaces any earlier handler, so only the most
            // recently built instance receives node changes.
            CustomCommands.OPGameNodeChangedCommand = new RelayCommand<object>(OPGameNodeChanged);
            #endregion

            #region 初始化通用设置
            // If LocalGameInfo is null the flag stays false.
            ReadCustomAccMode();
            #endregion
        }

        /// <summary>
        /// 区域或者节点选择发生变化时
        /// </summary>
        /// <param name="node"></param>
        private void OPGameNodeChanged(object node)
        {
            if (node != null)
            {
                CurrentGameNode = (LocalOPGameInfo)node;
            }
        }


        /// <summary>
        /// 切换节点并加速
        /// </summary>
        private async void CurrentGameAcc()
        {
            try
            {
                // With no entry picked, for example when no nodes loaded, there is nothing to
                // start.
                if (CurrentGameNode == null)
                {
                    Log.Logger.Warning("CurrentGameNode == null", MethodBase.GetCurrentMethod().Name);
                    return;
                }

                // Android games must already be installed; PC games skip this check.
                if (Device != "pc" && ViewModelLocator.GameDetailVM.AndroidGameExist == false)
                {
                    ShowMsg("当前游戏未安装无法加速");

                    return;
                }

                // A running acceleration is stopped only after the user confirms; Cancel leaves it
                // running and the window open.
                if (ViewModelLocator.AccServiceVM.GameAccStatus == AccStatus.RUNNING)
                {
                    var result = await ViewModelLocator.MsgVM.ShowMsgWinAsync("游戏加速中切换游戏加速可能导致当前游戏断线").ConfigureAwait(false);
                    if (result == MessageBoxResult.Cancel) return;

                    // A PC game stays on its page, as the detail page's own start does.
                    ViewModelLocator.AccServiceVM.Stop(Device != "pc");
                }

                // Closing saves the only-run flag as well, and SaveCustomAccMode saves it again
                // below.
                WinClose();

                var node = CurrentGameNode.NodeInfo;

                // PC entries take their ID from the node itself, so they never enter here. Android
                // entries carry the major node's GameNodeName as ID, and when the main node's ID
                // differs, the first minor node sharing that name is used, if there is one.
                if (node.ID != CurrentGameNode.ID)
                {
                    //如果是附加节点查找现有节点
                    if (CurrentGameNode.MinorNodes?.Any() == true)
                    {
                        Log.Information("select node use minor node");
                        // GetNodes already filtered MinorNodes to the same GameNodeName, so the
                        // first one matches the picked server.
                        node = CurrentGameNode.MinorNodes.First().GameNode;
                    }
                    else
                    {
                        Log.Information($"{node.ID} node not any minor nodes");
                    }
                }

                // The started node carries the entry's display name: the server label for Android
                // entries and the node's own name for PC ones.
                node.Name = CurrentGameNode.Name;

                SaveCustomAccMode();

                // The start is recorded as a manual start from the accelerate button, made before
                // any launch call.
                ViewModelLocator.GameDetailVM.CurrentAccBIContext = new BIContextEntity()
                {
                    AreaType = BIAreaType.游戏详情页,
                    StartActionType = BIStartActionType.手动加速,
                    ExposeString = ExposeSite,
                    ControlType = BIControlType.加速按钮,
                    CurrentAppPage = new op.UI.Converter.BIPageTypeConverter().CurrentClientPageConverter(ViewModelLocator.MainWinVM.CurrentPage)
                };
                // Off the detail pages, SetCurrentGameInfo is called with the game and exposure site before launch.
                if (ViewModelLocator.MainWinVM.CurrentPage != MainPage.PCGameDetailPage && ViewModelLocator.MainWinVM.CurrentPage != MainPage.GameDetailPage)
                {
                    ViewModelLocator.GameDetailVM.SetCurrentGameInfo(CurrentOPGameInfo, ExposeSite);
                }

                // A PC game starts its acceleration on the picked node and that node's area, which the
                // node choice keeps. Only-run starts the game without the node; otherwise the main,
                // download and SI nodes are all passed on.
                if (Device == "pc")
                {
                    // The area is the name of the group holding the picked entry; First throws if
                    // no group holds it, and the catch below logs that.
                    var area = GameNodeSource.First(x => x.LocalOPGameInfos.Contains(CurrentGameNode)).Name;
                    ViewModelLocator.AccServiceVM.Start(CurrentOPGameInfo, AccDeviceType.pc, node, CurrentGameNode.DLNodeInfo, CurrentGameNode.SINodeInfo, area: area);
                }
                else if (IsOnlyRunGame)
                {
                    //仅运行游戏
                    await ViewModelLocator.GameDetailVM.OnlyRunGame(isReAcc: false);
                }
                else
                {
                    //正常加速
                    await ViewModelLocator.GameDetailVM.AndroidGameRun(CurrentOPGameInfo, false, node, CurrentGameNode.DLNodeInfo, CurrentGameNode.SINodeInfo);
                }

                // Inland 0 logs as abroad, and any other value, or a null game, logs as domestic.
                var _Inland = CurrentOPGameInfo?.Inland == 0 ? BIArea.国外.GetDescription() : BIArea.国内.GetDescription();

                // Posted only after a start was attempted; the early returns above post nothing.
                OPLogHelper.PostOpLog(new ClickButtonEvent(

                         new BIButtonExposeInfo(
                             new BIPageTypeConverter().CurrentClientPageConverter(ViewModelLocator.MainWinVM.CurrentPage),//当前页面（App页面类型）
                             BIShowWindowType.游戏节点选择弹窗,//弹窗类型
                             BIControlType.加速按钮,//按钮类型
                             BIControlFunType.加速按钮//按钮功能
                             ),
                         BIAppPageLink.无.GetDescription(),//链接跳转页面
                            BIAreaType.游戏详情页.GetDescription(),//所属窗体类型
                            "",

                         CurrentOPGameInfo.ExposeSort,
                         CurrentOPGameInfo.Name,
                         CurrentOPGameInfo.PackageName,
                         (Device == "pc" ? BIGameTerminal.PC : BIGameTerminal.Android).GetDescription(),
                         _Inland,
                         "",
                        CurrentOPGameInfo.ID
                         ),
                       ViewModelLocator.UserInfoVM?.UserInfo
                       );
            }
            catch (Exception ex)
            {
                Log.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        private void RefreshNode()
        {
            try
            {
                if (CurrentOPGameInfo == null)
                {
                    Log.Logger.Warning("CurrentOPGameInfo == null", MethodBase.GetCurrentMethod().Name);
                    return;
                }
                // Unlike CurrentGameAcc, an Inland value other than 0 or 1 logs an empty area.
                var _Inland = CurrentOPGameInfo?.Inland == 0 ? BIArea.国外.GetDescription() : CurrentOPGameInfo?.Inland == 1 ? BIArea.国内.GetDescription() : "";

                var _gameTerminal = Device == "pc" ? BIGameTerminal.PC : BIGameTerminal.Android;

                OPLogHelper.PostOpLog(new ClickButtonEvent(

                         new BIButtonExposeInfo(
                             new BIPageTypeConverter().CurrentClientPageConverter(ViewModelLocator.MainWinVM.CurrentPage),//当前页面（App页面类型）
                             BIShowWindowType.游戏节点选择弹窗,//弹窗类型（首页走BIAppPage;其他走BIShowWindowType）
                             BIControlType.选择重新加载节点按钮,//按钮类型
                             BIControlFunType.重新加载按钮//按钮功能
                             ),
                         BIAppPageLink.重新加载节点选择列表的按钮.GetDescription(),//链接跳转页面
                            BIAreaType.游戏详情页.GetDescription(),//所属窗体类型
                            BIExposeSite.中部.GetDescription(),//曝光位置

                         CurrentOPGameInfo?.ExposeSort,
                         CurrentOPGameInfo?.Name,
                         CurrentOPGameInfo?.PackageName,
                         _gameTerminal.GetDescription(),
                         _Inland,
                         "",
                        CurrentOPGameInfo.ID
                         ),
                       ViewModelLocator.UserInfoVM?.UserInfo
                       );

                // GetNodes is async void, so this returns before loading ends, and its failures
                // stay in GetNodes' own catch.
                GetNodes();
            }
            catch (Exception ex)
            {
                Log.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// 显示气泡消息
        /// </summary>
        /// <param name="msg"></param>
        public void ShowMsg(string msg)
        {
            // Marshals the toast to the UI thread, because GetNodes and GetPcNodeSource call this
            // from a Task.Run worker.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Toast.Show(msg, WindowManagementHelper.GetWin<OPGameNodeSelectWindow>(WindowsResources.OPGameNodeSelectWin));
            });
        }

        /// <summary>
        /// 获取游戏节列表
        /// </summary>
        private async void GetNodes()
        {
            try
            {
                if (CurrentOPGameInfo == null)
                {
                    Log.Logger.Warning("CurrentOPGameInfo == null", MethodBase.GetCurrentMethod().Name);
                    return;
                }
                IsLoading = true;
                // Fetching and grouping run on a worker thread, and GameNodeSource and
                // CurrentGameNode are also assigned there.
                await Task.Run(() =>
                {
                    // For pc this stays null, so neither the failure branch nor the common-node
                    // block runs and only the area groups are used.
                    var _gameNodeInfo = Device == "pc" ? null : ViewModelLocator.GameNodeVM.GetOPGameNodes(CurrentOPGameInfo);

                    // A failed fetch shows the returned message and leaves the previous list as it
                    // was.
                    if (_gameNodeInfo?.Result.IsSuccess == false)
                    {
                        ShowMsg(_gameNodeInfo.Result.Msg);
                    }
                    else
                    {
                        #region 将节点包装成列表方式 （这里做成这样层级，以便后期加区域）

                        List<LocalOPGameSource> _localOPGameInfos = Device == "pc" ? GetPcNodeSource() : new List<LocalOPGameSource>();//列表分组

                        #region 正常节点

                        if (_gameNodeInfo?.Result.CommonNodes != null)
                        {
                            var commonNodes = _gameNodeInfo.Result.CommonNodes;
                            //普通节点区域
                            var commonAreas = new LocalOPGameSource()
                            {
                                Name = commonNodes.Title,
                                LocalOPGameInfos = new List<LocalOPGameInfo>()//这里每个区域的节点列表
                            };
                            // Each major node with a non-blank Server becomes an entry whose minor
                            // nodes share its GameNodeName; nodes with a blank server are dropped.
                            foreach (var cnode in commonNodes.MajorNodes)
                            {

                                if (!cnode.Server.IsNullOrWhiteSpace())
                                {
                                    commonAreas.LocalOPGameInfos.Add(new LocalOPGameInfo()
                                    {
                                        NodeInfo = cnode.GameNode,
                                        DLNodeInfo = cnode.DownLoadNode,
                                        SINodeInfo = cnode.LoginNode,
                                        Name = cnode.Server,
                                        ID = cnode.GameNodeName,
                                        MinorNodes = commonNodes.MinorNodes?.Where(x => x.GameNodeName == cnode.GameNodeName)?.ToList()
                                    });
                                }

                            }
                            _localOPGameInfos.Add(commonAreas);
                        }
                        #endregion
                        // Empty groups, from all servers blank or an area with no nodes, are
                        // removed, so when any group is left its first entry exists for the
                        // default below.
                        _localOPGameInfos.RemoveAll(x => x.LocalOPGameInfos.Count == 0);
                        GameNodeSource = new ObservableCollection<LocalOPGameSource>(_localOPGameInfos);//数据绑定
                        #endregion

                        if (GameNodeSource.Any())
                        {
                            // Each reload resets the choice to the first entry of the first group.
                            GameNodeSource.First().LocalOPGameInfos.First().IsSelected = true;//默认选中第一个
                            CurrentGameNode = GameNodeSource.First().LocalOPGameInfos.First();
                        }
                        else
                        {
                            ShowMsg("当前无可用节点");
                        }

                    }


                });

                IsLoading = false;

            }
            catch (Exception ex)
            {
                // An exception resets loading and shows the same message as an empty result.
                IsLoading = false;
                ShowMsg("当前无可用节点");
                Log.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// One group per area of the PC game, with the area's nodes; an area whose nodes cannot be had is told and left out.
        /// </summary>
        private List<LocalOPGameSource> GetPcNodeSource()
        {
            var sources = new List<LocalOPGameSource>();
            // A null area list counts as no areas, which gives an empty result and the no-nodes
            // toast in GetNodes.
            foreach (var area in CurrentOPGameInfo.GetAreasInfo() ?? new List<OPGameAreaInfo>())
            {
                var ret = ViewModelLocator.GameNodeVM.GetPcGameNodes(CurrentOPGameInfo, area.Area).Result;
                // A failed area shows its message and is skipped, while the other areas are still
                // listed.
                if (!ret.IsSuccess)
                {
                    ShowMsg(ret.Msg);
                    continue;
                }
                // Every node of an area shares that area's DLNode and SINode, and its ID equals
                // the node's own ID, so CurrentGameAcc keeps the node as picked.
                sources.Add(new LocalOPGameSource
                {
                    Name = area.Area,
                    LocalOPGameInfos = ret.Nodes.Select(x => new LocalOPGameInfo { NodeInfo = x, DLNodeInfo = ret.DLNode, SINodeInfo = ret.SINode, Name = x.Name, ID = x.ID }).ToList()
                });
            }
            return sources;
        }

        /// <summary>
        /// 窗体加载事件
        /// </summary>
        private void WinLoaded()
        {
            try
            {
                GetNodes();
            }
            catch (Exception ex)
            {
                Log.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// 窗体关闭事件
        /// </summary>
        private void WinClose()
        {
            try
            {
                // Saving on every close keeps the only-run flag even when the window closes
                // without accelerating.
                SaveCustomAccMode(); //保存本地设置

                WindowManagementHelper.WinClose(WindowsResources.OPGameNodeSelectWin);
            }
            catch (Exception ex)
            {
                Log.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }


        /// <summary>
        /// 读取通用设置
        /// </summary>
        private void ReadCustomAccMode()
        {
            if (ViewModelLocator.GameDetailVM.LocalGameInfo == null)
            {
                Log.Logger.Warning("ViewModelLocator.GameDetailVM.LocalGameInfo == null", MethodBase.GetCurrentMethod().Name);
                return;
            }
            IsOnlyRunGame = ViewModelLocator.GameDetailVM.LocalGameInfo.IsOnlyRunGame;

        }

        /// <summary>
        /// 保存通用设置
        /// </summary>
        private void SaveCustomAccMode()
        {
            // Without a LocalGameInfo the flag is neither read nor saved.
            if (ViewModelLocator.GameDetailVM.LocalGameInfo == null)
            {
                Log.Logger.Warning("ViewModelLocator.GameDetailVM.LocalGameInfo == null", MethodBase.GetCurrentMethod().Name);
                return;
            }
            ViewModelLocator.GameDetailVM.LocalGameInfo.IsOnlyRunGame = IsOnlyRunGame;

        }


        #endregion
    }
}
