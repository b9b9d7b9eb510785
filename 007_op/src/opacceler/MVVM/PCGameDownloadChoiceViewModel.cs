/*
 * Drives the window in which the user decides how a PC game is launched or obtained: a hand-picked
 * executable path, an in-app download of the game package, or a launcher platform that is either
 * already detected on the machine or whose installer is downloaded here. Commands bound in the
 * constructor feed mostly into Confirm, which reads CurrentSet, Platform, PlatTypeID, PlayStatus
 * and PlayText together to start, pause or resume a download through ViewModelLocator.PcDMVM, run
 * an install, or save the choice into the per-game config. Progress, add and completion events
 * from PcDMVM update the PackageInfos entry with the same ID; completion checks the MD5 and
 * prepares the install step. CheckIsUnZip detects a file already on disk and switches the button
 * to install mode, and UnZipInstall then launches an exe/msi or extracts a zip. CurrentGameInit
 * has to run on every window load, because it resets the per-window state that the other methods
 * rely on.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json.Linq;
using op;
using op.MVVM;
using op.MVVM.Model;
using op.MVVM.Model.Enum;
using op.UI.Toast;
using opaccelerlib;
using opaccelerlib.Extension;
using opaccelerlib.NetService;
using opaccelerlib.NetService.Model;
using opaccelerlib.OpLog;
using opaccelerlib.OpLog.Model;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WinForms = System.Windows.Forms;
using MessageBoxResult = op.MVVM.MessageBoxResult;

namespace opacceler.MVVM;

/// <summary>
/// One instance serves the choice window across openings: CurrentGameInit resets most fields on
/// each load, but PackageInfos is never cleared there, so a download still running is picked up
/// again when the window reopens for the same game.
/// </summary>
public class PCGameDownloadChoiceViewModel : ObservableObject
{
    /// <summary>
    /// Holds the description string of a PcDownloadSetEnum member (Manual_Set or Onekey_Download),
    /// or null when a launcher platform is the active choice; every check compares it by string
    /// equality against GetDescription().
    /// </summary>
    private string _CurrentSet;

    public List<string> ShortCuts;
    /// <summary>
    /// Makes CheckIsUnZip hash an existing download at most once per window load; CurrentGameInit
    /// resets it to false.
    /// </summary>
    private bool checkedMD5;

    /// <summary>
    /// Same once-per-load guard as checkedMD5, but for the hash that UnZipInstall does before
    /// installing when the game has no platform list.
    /// </summary>
    private bool unZipCheckedMD5;

    /// <summary>
    /// Each command maps to a private handler below. The three PcDMVM event subscriptions are made
    /// once, here, so download events reach this instance whether or not the window is currently
    /// shown.
    /// </summary>
    public PCGameDownloadChoiceViewModel()
    {
        PCGameDownloadChoiceWinClickCommand = new RelayCommand<object>(PCGameDownloadChoiceWinClick);
        WinLoadedCommand = new RelayCommand<object>(CurrentGameInit);
        OpenGamePathCommand = new RelayCommand(OpenGamePath);
        OpenGameDownloadCommand = new RelayCommand(OpenGameDownload);
        OpenPlatDownloadCommand = new RelayCommand(OpenPlatDownload);
        WinCloseCommand = new RelayCommand(WinClose);
        PlatTypeChangedCommand = new RelayCommand<object>(PlatTypeChanged);
        ConfirmCommand = new RelayCommand(Confirm);
        ManualSetCommand = new RelayCommand(ManualSet);
        PCDownloadCommand = new RelayCommand(PCDownload);
        ChangeUnZipPathCommand = new RelayCommand(ChangeUnZipPath);

        ViewModelLocator.PcDMVM.OnPcDownloadProgressEvent += PcDMVM_OnPcDownloadProgressEvent;
        ViewModelLocator.PcDMVM.AddPcDownloadEvent += PcDMVM_AddPcDownloadEvent;
        ViewModelLocator.PcDMVM.PcDownloadCompletedEvent += PcDMVM_PcDownloadCompletedEvent;

    }
    public ICommand PCGameDownloadChoiceWinClickCommand { get; set; }

    public string CurrentSet
    {
        get => _CurrentSet;
        set => SetProperty(ref _CurrentSet, value);
    }
    /// <summary>
    /// GameId values of launcher platforms detected on this machine; a platform counts as installed
    /// only when its OPGamePlatformInfo.GameId is in this list, and the checks read it right after
    /// awaiting CommonHelper.Instance.IsInstallPcPlat().
    /// </summary>
    public List<int> Platforms = new List<int>();

    /// <summary>
    /// Platforms offered for the current game. An empty list switches the window to game-only mode
    /// (one-key download or manual path); note that the `PlatformLists?.Count == 0` tests evaluate
    /// to false when the list is null.
    /// </summary>
    private List<OPGamePlatformInfo> _PlatformLists = new List<OPGamePlatformInfo>();

    public List<OPGamePlatformInfo> PlatformLists
    {
        get => _PlatformLists;
        set => SetProperty(ref _PlatformLists, value);
    }

    /// <summary>
    /// Holds the numeric PlatTypeEnum value as a string; it is turned back into the enum with
    /// Enum.Parse, so it must contain a number or an enum member name.
    /// </summary>
    private string _PlatTypeID;

    /// <summary>
    /// 游戏平台id
    /// </summary>
    public string PlatTypeID
    {
        get => _PlatTypeID;
        set => SetProperty(ref _PlatTypeID, value);
    }

    /// <summary>
    /// 0 means no download is running, 1 means downloading, 2 means paused; Confirm and
    /// StopDownload move between these values and always set PlayText to match.
    /// </summary>
    private int _PlayStatus;

    public int PlayStatus
    {
        get => _PlayStatus;
        set => SetProperty(ref _PlayStatus, value);
    }

    /// <summary>
    /// The button caption doubles as state: Confirm and the completion handler compare PlayText by
    /// equality with StartInstall, Close and the other label fields, so it should only ever be
    /// assigned from those fields.
    /// </summary>
    private string _PlayText = "确定";

    public string PlayText
    {
        get => _PlayText;
        set => SetProperty(ref _PlayText, value);
    }

    private string _GameLocalPath;

    public string GameLocalPath
    {
        get => _GameLocalPath;
        set => SetProperty(ref _GameLocalPath, value);
    }

    /// <summary>
    /// Folder for in-app game package downloads. Its first character is taken as the drive letter
    /// in the free-space check, so it has to be an absolute drive path such as "D:\Games".
    /// </summary>
    private string _GameDownloadPath;

    public string GameDownloadPath
    {
        get => _GameDownloadPath;
        set => SetProperty(ref _GameDownloadPath, value);
    }

    /// <summary>
    /// Root folder for zip extraction; the archive is unpacked into UnZipPath\&lt;archive name
    /// without extension&gt;\, and Confirm later opens that folder once the caption is Close.
    /// </summary>
    private string _UnZipPath;

    public string UnZipPath
    {
        get => _UnZipPath;
        set => SetProperty(ref _UnZipPath, value);
    }


    private string _UnZipPathTip;

    public string UnZipPathTip
    {
        get => _UnZipPathTip;
        set => SetProperty(ref _UnZipPathTip, value);
    }

    /// <summary>
    /// Install status text. Null or empty means no install is running or finished; PCDownload and
    /// CheckIsUnZip pick the caption based on it, and success is detected by the "安装成功" prefix that
    /// UnZipInstall writes.
    /// </summary>
    public string UnZipMess
    {
        get => _UnZipMess;
        set => SetProperty(ref _UnZipMess, value);
    }

    private string _UnZipMess;

    /// <summary>
    /// Non-null only when the user picked a platform that is not detected; in that state Confirm
    /// downloads the platform installer from Platform.DownloadUrl instead of saving a run platform.
    /// </summary>
    public OPGamePlatformInfo Platform
    {
        get => _Platform;
        set => SetProperty(ref _Platform, value);
    }

    private OPGamePlatformInfo _Platform;
    private string _PlatTip;

    public string PlatTip
    {
        get => _PlatTip;
        set => SetProperty(ref _PlatTip, value);
    }

    private string _PlatDownloadPath;

    public string PlatDownloadPath
    {
        get => _PlatDownloadPath;
        set => SetProperty(ref _PlatDownloadPath, value);
    }

    /// <summary>
    /// These labels are both captions and state markers; changing one text changes which branch of
    /// Confirm or PCDownload is taken whenever it is compared.
    /// </summary>
    private string StartDownload = "开始下载";
    private string PauseDownload = "暂停下载";
    private string ResumeDownload = "恢复下载";
    private string StartInstall = "开始安装";
    private string OK = "确定";
    private string ChoosePath = "请选择路径";
    private string GameInstalling = "游戏安装中";
    private string Installing = "安装中";
    private string Close = "关闭";

    /// <summary>
    /// 本地平台数据（具体某游戏）
    /// </summary>
    private LocalGameInfo local_config = new LocalGameInfo();

    public ICommand WinLoadedCommand { get; set; }
    public ICommand OpenGamePathCommand { get; set; }
    public ICommand WinCloseCommand { get; set; }

    public ICommand PlatTypeChangedCommand { get; set; }

    public ICommand ConfirmCommand { get; set; }

    public ICommand ManualSetCommand { get; set; }

    public ICommand PCDownloadCommand { get; set; }

    public ICommand OpenGameDownloadCommand { get; set; }

    public ICommand OpenPlatDownloadCommand { get; set; }

    public ICommand ChangeUnZipPathCommand { get; set; }


    /// <summary>
    /// Downloads this view model is tracking. The ID is the game ID for game packages or the parsed
    /// platform ID for platform installers, and every handler finds its entry by that ID.
    /// </summary>
    private ObservableCollection<PackageInfo> _PackageInfos = new ObservableCollection<PackageInfo>();

    public ObservableCollection<PackageInfo> PackageInfos
    {
        get => _PackageInfos;
        set => SetProperty(ref _PackageInfos, value);
    }

    private PackageInfo _CurPackageInfo = new PackageInfo();

    public PackageInfo CurPackageInfo
    {
        get => _CurPackageInfo;
        set => SetProperty(ref _CurPackageInfo, value);
    }

    /// <summary>
    /// Full path of the downloaded file to install. It is set from AddTask's return value or by
    /// CheckIsUnZip when a file already exists, and WinClose clears it.
    /// </summary>
    public string InstallFile;

    /// <summary>
    /// Opens the folder picker through the UI dispatcher; if the dialog is cancelled, UnZipPath and
    /// the tip stay as they were.
    /// </summary>
    private async void ChangeUnZipPath()
    {
        await DispatcherHelper.UIDispatcher.InvokeAsync(() =>
        {
            var folderBrowserDialog = new WinForms.FolderBrowserDialog
            {
                Description = ChoosePath
            };
            if (folderBrowserDialog.ShowDialog() == WinForms.DialogResult.OK)
            {
                UnZipPath = folderBrowserDialog.SelectedPath;
                UnZipPathTip = $"将会安装至 {UnZipPath}";
            }
        });
    }

    /// <summary>
    /// Receives the bound control as a command parameter and gives it focus; anything that is not a
    /// TextBox makes the cast throw, which is caught and logged.
    /// </summary>
    private void PCGameDownloadChoiceWinClick(object ob)
    {
        try
        {
            if (ob != null)
            {
                ((TextBox)ob).Focus();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex.ToString(), MethodBase.GetCurrentMethod().Name);
        }
    }

    /// <summary>
    /// Applies one progress tick from PcDMVM to the PackageInfos entry with the same ID; ticks for
    /// games that have no entry here are ignored.
    /// </summary>
    private void PcDMVM_OnPcDownloadProgressEvent(OPGameInfo gameInfo, AivmDownloadViewModel ad, Downloader.DownloadProgressChangedEventArgs dp)
    {
        try
        {
            if (gameInfo == null)
            {
                Log.Logger.Warning("gameInfo == null", MethodBase.GetCurrentMethod().Name);
                return;
            }
            PackageInfo pi = PackageInfos.FirstOrDefault(t => t.ID == gameInfo.ID);

            if (pi != null)
            {
                pi.PackageSize = dp.TotalBytesToReceive;
                // Rounded to one decimal and capped at 99.9, so the bar never shows 100 during
                // transfer; for example, 99.96 rounds to 100.0 and is shown as 99.9. The entry is
                // removed by the completion handler instead.
                pi.Progress = Math.Round(dp.ProgressPercentage, 1) >= 100 ? 99.9 : Math.Round(dp.ProgressPercentage, 1);
                pi.UploadSpeed = "传输速率：" + CommonHelper.FormatBytes(dp.BytesPerSecondSpeed) + "/S";
                // Clamps the received count to the total, so the "downloaded" text never exceeds
                // the file size.
                pi.UploadedBytes = ad.ReceivedBytesSize > dp.TotalBytesToReceive ? dp.TotalBytesToReceive : ad.ReceivedBytesSize;
                pi.UploadedBytesMB = "已下载：" + CommonHelper.GetSizeMB(pi.UploadedBytes);
                pi.PackageSizeMB = "文件大小：" + CommonHelper.GetSizeMB(pi.PackageSize);
                // Zero speed skips the remaining-time calculation, which would otherwise divide by
                // zero; at 99.9 the remaining-time text is cleared in either branch.
                if (dp.BytesPerSecondSpeed == 0)
                {
                    if (pi.Progress == 99.9)
                    {
                        pi.OverTime = "";
                    }
                }
                else
                {
                    if (pi.Progress == 99.9)
                    {
                        pi.OverTime = "";
                    }
                    else
                    {
                        // Remaining bytes divided by the current rate; for example, a
                        // 1,000,000,000-byte package with 400,000,000 received at 10,000,000 bytes
                        // per second passes 60 to FormatTime.
                        pi.OverTime = "预计剩余：" + CommonHelper.FormatTime((pi.PackageSize - pi.UploadedBytes) / dp.BytesPerSecondSpeed);
                    }
                }
                if (pi.ID == gameInfo.ID)
                {
                    // Mirrors the percentage into AccServiceVM, for example "99.9%".
                    ViewModelLocator.AccServiceVM.PcDownloadProgress = pi.Progress.ToString() + "%";
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex.ToString(), MethodBase.GetCurrentMethod().Name);
        }
    }

    /// <summary>
    /// Starts tracking a new download: it builds the entry, adds it on the UI thread because
    /// PackageInfos is a bound ObservableCollection, and posts an install-start analytics event. If
    /// any step throws, an InstallFail event with Error run status is posted instead.
    /// </summary>
    private void PcDMVM_AddPcDownloadEvent(AppDownloadInfo pcDownInfo)
    {
        try
        {
            CurPackageInfo = new PackageInfo
            {
                ID = pcDownInfo.GameInfo.ID,
                GameName = pcDownInfo.GameInfo.Name,
                DelName = "暂停",
                PathFileName = new List<string>() { pcDownInfo.DownloadInfo?.SavePath },
                PackageName = pcDownInfo.GameInfo?.PackageName,
                Source = ViewModelLocator.InstallQueueVM.DownloadImp,
                InstallName = "下载中",
                CanDel = true
            };
            DispatcherHelper.CheckBeginInvokeOnUI(() => { PackageInfos.Add(CurPackageInfo); });

            // Inland 0 maps to Oversea; any other value, including a null GameInfo, maps to
            // Mainland.
            string AreaType = pcDownInfo.GameInfo?.Inland == 0 ? BIArea.Oversea.GetDescription() : BIArea.Mainland.GetDescription();
            BIGameAcquisition bIGameAcquisition;
            // DownloadSource 1 selects 官方直投; every other value selects ImportProject.
            bIGameAcquisition = pcDownInfo.GameInfo.DownloadSource == 1 ? BIGameAcquisition.官方直投 : BIGameAcquisition.ImportProject;
            OPLogHelper.PostOpLog(new GameInstallEvent(BIAppPage.GameList.GetDescription(), BIAreaType.All.GetDescription(), "", pcDownInfo.GameInfo.ExposeSort, BIInstallStatus.InstallStart.GetDescription(),
                (int)BIGameRunStatus.NotStart, "", bIGameAcquisition.GetDescription(), pcDownInfo.GameInfo.Name, pcDownInfo.GameInfo.PackageName,
                BIGameTerminal.PC.GetDescription(), AreaType, "", pcDownInfo.GameInfo.ID), ViewModelLocator.UserInfoVM?.UserInfo);
        }
        catch (Exception ex)
        {
            string AreaType = pcDownInfo.GameInfo?.Inland == 0 ? BIArea.Oversea.GetDescription() : BIArea.Mainland.GetDescription();
            BIGameAcquisition bIGameAcquisition;
            bIGameAcquisition = pcDownInfo.GameInfo.DownloadSource == 1 ? BIGameAcquisition.官方直投 : BIGameAcquisition.ImportProject;
            OPLogHelper.PostOpLog(new GameInstallEvent(BIAppPage.GameList.GetDescription(), BIAreaType.All.GetDescription(), "", pcDownInfo.GameInfo.ExposeSort, BIInstallStatus.InstallFail.GetDescription(),
                (int)BIGameRunStatus.Error, "", bIGameAcquisition.GetDescription(), pcDownInfo.GameInfo.Name, pcDownInfo.GameInfo.PackageName,
                BIGameTerminal.PC.GetDescription(), AreaType, "", pcDownInfo.GameInfo.ID), ViewModelLocator.UserInfoVM?.UserInfo);
            Log.Error(ex.ToString(), MethodBase.GetCurrentMethod().Name);
        }
    }

    /// <summary>
    /// Runs when PcDMVM reports a finished download: it drops the tracking entry and task, verifies
    /// the MD5 when one is given, adds the game to the local library, and then prepares the button
    /// and tip for the install step according to the file's extension.
    /// </summary>
    private async void PcDMVM_PcDownloadCompletedEvent(AppDownloadInfo pcDownInfo)
    {
        try
        {
            if (pcDownInfo == null || pcDownInfo.GameInfo == null)
            {
                Log.Logger.Warning("pcDownInfo == null|| pcDownInfo.GameInfo==null", MethodBase.GetCurrentMethod().Name);
                return;
            }

            PackageInfo pi = PackageInfos.FirstOrDefault(t => t.ID == pcDownInfo.GameInfo.ID);

            if (pi != null)
            {
                // The entry and the PcDMVM task are removed before verification, so a failed hash
                // check still leaves nothing tracked.
                PackageInfos.Remove(pi);
                CurPackageInfo = null;
                ViewModelLocator.PcDMVM.RemoveTask(new OPGameInfo { ID = pi.ID });
                string AreaType;
                BIGameAcquisition bIGameAcquisition;
                // Hashing runs only when the game carries a DownloadMD5. The computed hash is
                // lowercased but the stored value is used as given, so a match needs a lowercase
                // hex string in DownloadMD5.
                if (!string.IsNullOrWhiteSpace(pcDownInfo.GameInfo?.DownloadMD5))
                {
                    HashMD5 hashMD5 = HashMD5.Create();

                    var md5 = hashMD5.CalculateMD5(pcDownInfo.DownloadInfo.SavePath, FileAccess.Read, FileShare.ReadWrite).ToLower();

                    var source = pcDownInfo.GameInfo?.DownloadMD5;

                    Log.Warning($"[{pi.GameName}]源md5:{source},下载md5:{md5}");

                    if (md5 != source)
                    {
                        // Deletes the bad file with up to five attempts 500 ms apart. delCount
                        // starts at 1, and the finally block increments it on every pass,
                        // including after continue. The loop stops early once the file no longer
                        // exists.
                        if (pi.PathFileName.Count > 0 && Directory.Exists(Path.GetDirectoryName(pi.PathFileName[0])))
                        {
                            int delCount = 1;
                            while (delCount < 6)
                            {
                                await Task.Delay(500).ConfigureAwait(false);
                                try
                                {
                                    if (File.Exists(pi.PathFileName[0]))
                                    {
                                        File.Delete(pi.PathFileName[0]);
                                        if (File.Exists(pi.PathFileName[0]))
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            delCount = 6;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        delCount = 6;
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Error($"md5检验失败，[{pi.GameName}]删除文件[{pi.PathFileName[0]}]异常，失败次数{delCount}:" + ex.ToString());
                                    continue;
                                }
                                finally
                                {
                                    // Runs after continue as well as after break, which is what
                                    // bounds the loop at attempts 1 through 5.
                                    delCount++;
                                }
                            }
                        }
                        Log.Warning($@"[{pi.GameName}]文件校验失败，已删除下载文件！");
                        Toast.Show($@"[{pi.GameName}]文件校验失败，已删除下载文件！", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));

                        AreaType = pcDownInfo.GameInfo?.Inland == 0 ? BIArea.Oversea.GetDescription() : BIArea.Mainland.GetDescription();
                        bIGameAcquisition = pcDownInfo.GameInfo.DownloadSource == 1 ? BIGameAcquisition.官方直投 : BIGameAcquisition.ImportProject;

                        OPLogHelper.PostOpLog(new GameInstallEvent(BIAppPage.GameList.GetDescription(), BIAreaType.All.GetDescription(), "", pcDownInfo.GameInfo.ExposeSort, BIInstallStatus.InstallFail.GetDescription(),
                            (int)BIGameRunStatus.NotStart, "", bIGameAcquisition.GetDescription(), pcDownInfo.GameInfo.Name, pcDownInfo.GameInfo.PackageName,
                            BIGameTerminal.PC.GetDescription(), AreaType, "", pcDownInfo.GameInfo.ID), ViewModelLocator.UserInfoVM?.UserInfo);
                        // After a failed check the window closes, with the file deleted and an
                        // InstallFail event sent with NotStart status.
                        WinClose();
                        return;
                    }
                }
                // The library entry is built from GameDetailVM.CurrentGameInfo, not from the
                // finished download's GameInfo, and it is inserted only if that ID is not already
                // in LocalGameInfoSource.
                if (!ViewModelLocator.LocalGameVM.LocalGameInfoSource.Any(t => t.ID == ViewModelLocator.GameDetailVM.CurrentGameInfo?.ID))
                {
                    ViewModelLocator.LocalGameVM.InsertLocalGameInfo(ViewModelLocator.GameDetailVM.CurrentGameInfo, 0);
                    ViewModelLocator.LocalGameVM.GameInfoChanged(nameof(ViewModelLocator.LocalGameVM.LocalGameInfoSource));
                }
                Log.Information($"pc[{pi.GameName}]下载完成");
                Toast.Show($@"[{pi.GameName}]下载完成", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));

                AreaType = pcDownInfo.GameInfo?.Inland == 0 ? BIArea.Oversea.GetDescription() : BIArea.Mainland.GetDescription();
                bIGameAcquisition = pcDownInfo.GameInfo.DownloadSource == 1 ? BIGameAcquisition.官方直投 : BIGameAcquisition.ImportProject;
                OPLogHelper.PostOpLog(new GameInstallEvent(BIAppPage.GameList.GetDescription(), BIAreaType.All.GetDescription(), "", pcDownInfo.GameInfo.ExposeSort, BIInstallStatus.InstallSuccess.GetDescription(),
                    (int)BIGameRunStatus.NotStart, "", bIGameAcquisition.GetDescription(), pcDownInfo.GameInfo.Name, pcDownInfo.GameInfo.PackageName,
                    BIGameTerminal.PC.GetDescription(), AreaType, "", pcDownInfo.GameInfo.ID), ViewModelLocator.UserInfoVM?.UserInfo);
                // StartInstall is used for one-key game downloads and for platform installer
                // downloads, which routes the next Confirm into UnZipInstall; any other mode shows
                // OK.
                PlayText = CurrentSet == PcDownloadSetEnum.Onekey_Download.GetDescription() || Platform != null ? StartInstall : OK;
                PlayStatus = 0;
                // Raised even though the value is unchanged, so bindings that depend on CurrentSet
                // re-evaluate against the new PlayText and PlayStatus.
                OnPropertyChanged(nameof(CurrentSet));
                // A zip waits for Confirm with UnZipPath preset to the game download folder. An
                // exe or msi falls through and is launched by the next Confirm. Any other
                // extension just opens its folder in Explorer and closes the window.
                if (!string.IsNullOrWhiteSpace(InstallFile))
                {
                    string ext = Path.GetExtension(InstallFile).ToLower();
                    if (ext == ".zip")
                    {
                        UnZipPath = GameDownloadPath;
                        UnZipPathTip = $"游戏下载完成，将会安装至 {UnZipPath}";
                        return;
                    }
                    else if (ext != ".exe" && ext != ".msi")
                    {
                        UnZipPathTip = UnZipPath = "";
                        Process.Start("explorer.exe", Path.GetDirectoryName(InstallFile));
                        WinClose();
                        return;
                    }
                }
                else
                {
                    UnZipPathTip = UnZipPath = "";
                }
            }
        }
        catch (Exception ex)
        {
            // Posts an InstallFail event with Error status for any exception thrown during
            // completion handling.
            string AreaType = pcDownInfo.GameInfo?.Inland == 0 ? BIArea.Oversea.GetDescription() : BIArea.Mainland.GetDescription();
            BIGameAcquisition bIGameAcquisition;
            bIGameAcquisition = pcDownInfo.GameInfo.DownloadSource == 1 ? BIGameAcquisition.官方直投 : BIGameAcquisition.ImportProject;
            OPLogHelper.PostOpLog(new GameInstallEvent(BIAppPage.GameList.GetDescription(), BIAreaType.All.GetDescription(), "", pcDownInfo.GameInfo.ExposeSort, BIInstallStatus.InstallFail.GetDescription(),
                (int)BIGameRunStatus.Error, "", bIGameAcquisition.GetDescription(), pcDownInfo.GameInfo.Name, pcDownInfo.GameInfo.PackageName,
                BIGameTerminal.PC.GetDescription(), AreaType, "", pcDownInfo.GameInfo.ID), ViewModelLocator.UserInfoVM?.UserInfo);
            Log.Error(ex.ToString(), MethodBase.GetCurrentMethod().Name);
        }
    }

    /// <summary>
    /// 手动设置
    /// </summary>
    private void ManualSet()
    {
        try
        {
            UnZipPathTip = null;
            PlatTypeID = null;
            Platform = null;
            PlayText = OK;
            // The local_config null check only gates clearing GameLocalPath; the saved config is
            // not touched until SaveGamePath runs.
            if (local_config != null)
            {
                GameLocalPath = "";
            }

            BIControlType controlType = BIControlType.ManualSetting;
            string AreaType = ViewModelLocator.GameDetailVM.CurrentGameInfo?.Inland == 0 ? BIArea.Oversea.GetDescription() : BIArea.Mainland.GetDescription();
            OPLogHelper.PostOpLog(new ClickButtonEvent(new BIButtonExposeInfo(BIAppPage.GameList, BIShowWindowType.FastGameWin, controlType, BIControlFunType.Jump),
                BIAppPageLink.GameOptWin.GetDescription(), BIAreaType.All.GetDescription(), BIExposeSite.No.GetDescription(), "1", "", "", BIGameTerminal.PC.GetDescription(), AreaType,
                 "", ViewModelLocator.GameDetailVM.CurrentGameInfo != null ? ViewModelLocator.GameDetailVM.CurrentGameInfo.ID : 0), ViewModelLocator.UserInfoVM?.UserInfo);
        }
        catch (Exception ex)
        {
            Log.Error(ex.ToString(), MethodBase.GetCurrentMethod().Name);
        }
    }

    /// <summary>
    /// 一键下载
    /// </summary>
    private void PCDownload()
    {
        try
        {
            UnZipPathTip = null;
            if (string.IsNullOrWhiteSpace(UnZipMess))
            {
                if (PlayStatus == 0)
                {
                    PlayText = StartDownload;
                }
                else
                {
                    if (PlayStatus == 1)
                    {
                        PlayText = PauseDownload;
                    }
                    else
                    {
                        PlayText = ResumeDownload;
                    }
                }
                // CheckIsUnZip is async void and is not awaited, so its caption change can land
                // after the analytics call below.
                CheckIsUnZip(GameDownloadPath, true);
            }
            else
            {
                if (UnZipMess == GameInstalling)
                {
                    PlayText = Installing;
                }
                else if (UnZipMess.StartsWith("安装成功"))
                {
                    PlayText = Close;
                }
                else
                {
                    if (PlayStatus == 0)
                    {
                        PlayText = StartDownload;
                    }
                    else
                    {
                        if (PlayStatus == 1)
                        {
                            PlayText = PauseDownload;
                        }
                        else
                        {
                            PlayText = ResumeDownload;
                        }
                    }
                }
            }
            BIControlType controlType = BIControlType.OneClickDownload;
            string AreaType = ViewModelLocator.GameDetailVM.CurrentGameInfo?.Inland == 0 ? BIArea.Oversea.GetDescription() : BIArea.Mainland.GetDescription();
            OPLogHelper.PostOpLog(new ClickButtonEvent(new BIButtonExposeInfo(BIAppPage.GameList, BIShowWindowType.FastGameWin, controlType, BIControlFunType.Jump),
                BIAppPageLink.GameOptWin.GetDescription(), BIAreaType.All.GetDescription(), BIExposeSite.No.GetDescription(), "1", "", "", BIGameTerminal.PC.GetDescription(), AreaType,
                 "", ViewModelLocator.GameDetailVM.CurrentGameInfo != null ? ViewModelLocator.GameDetailVM.CurrentGameInfo.ID : 0), ViewModelLocator.UserInfoVM?.UserInfo);
        }
        catch (Exception ex)
        {
            Log.Error(ex.ToString(), MethodBase.GetCurrentMethod().Name);
        }
    }

    /// <summary>
    /// 平台选择
    /// </summary>
    /// <param name="o"></param>
    private async void PlatTypeChanged(object o)
    {
        try
        {
            if (o is null)
            {
                Toast.Show("选择的平台为空！", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
                return;
            }
            Platform = null;
            OPGamePlatformInfo PlatType = (OPGamePlatformInfo)o;
            if (PlatType == null)
            {
                Toast.Show("选择的平台转换为空！", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
                return;
            }
            PlatTypeID = PlatType.ID;
            // A non-numeric ID leaves pid at 0, so the lookups compare against "0" and the PlatTip
            // text parses "0".
            int.TryParse(PlatTypeID, out var pid);

            if (PlatformLists.Any(t => t.ID == pid.ToString()))
            {
                OPGamePlatformInfo opi = PlatformLists.FirstOrDefault(t => t.ID == pid.ToString());

                await CommonHelper.Instance.IsInstallPcPlat();

                if (opi == null || !Platforms.Contains(opi.GameId))
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        PlatTip = $"本机未检测到该平台，点击 [{StartDownload}] 并安装。";
                    });
                    // Clears PlatTypeID, or raises a manual notification when it is already null,
                    // so in both cases the bound selector is told the selection was dropped.
                    if (PlatTypeID != null)
                    {
                        PlatTypeID = null;
                    }
                    else
                    {
                        OnPropertyChanged(nameof(PlatTypeID));
                    }
                    Platform = PlatType;
                    CurrentSet = null;
                    if (PlayStatus == 0)
                    {
                        PlayText = StartDownload;
                    }
                    else
                    {
                        if (PlayStatus == 1)
                        {
                            PlayText = PauseDownload;
                        }
                        else
                        {
                            PlayText = ResumeDownload;
                        }
                    }
                    UnZipPathTip = null;
                    // Checks whether the platform installer is already in PlatDownloadPath, so the
                    // button can offer install instead of download.
                    CheckIsUnZip(PlatDownloadPath);
                    return;
                }
            }
            BIControlType controlType = BIControlType.AllOptions;
            // Maps the platform ID to its analytics control type; for example, "8" becomes Steam.
            // IDs outside 4 to 14 stay AllOptions, and for those no click event is posted.
            switch (PlatTypeID)
            {
                case "4":
                    controlType = BIControlType.IndependentGame;
                    break;

                case "5":
                    controlType = BIControlType.TrialGameself;
                    break;

                case "6":
                    controlType = BIControlType.EpicGames;
                    break;

                case "7":
                    controlType = BIControlType.Origin;
                    break;

                case "8":
                    controlType = BIControlType.Steam;
                    break;

                case "9":
                    controlType = BIControlType.TrialSteam;
                    break;

                case "10":
                    controlType = BIControlType.GOG;
                    break;

                case "11":
                    controlType = BIControlType.UbisoftConnect;
                    break;

                case "12":
                    controlType = BIControlType.PlayCover;
                    break;

                case "13":
                    controlType = BIControlType.SelfPurchase;
                    break;

                case "14":
                    controlType = BIControlType.NetEase;
                    break;

                default:
                    controlType = BIControlType.AllOptions;
                    break;
            }
            if (controlType != BIControlType.AllOptions)
            {
                string AreaType = ViewModelLocator.GameDetailVM.CurrentGameInfo?.Inland == 0 ? BIArea.Oversea.GetDescription() : BIArea.Mainland.GetDescription();
                OPLogHelper.PostOpLog(new ClickButtonEvent(new BIButtonExposeInfo(BIAppPage.GameList, BIShowWindowType.FastGameWin, controlType, BIControlFunType.Jump),
                    BIAppPageLink.GameOptWin.GetDescription(), BIAreaType.All.GetDescription(), BIExposeSite.No.GetDescription(), "1", "", "", BIGameTerminal.PC.GetDescription(), AreaType,
                     "", ViewModelLocator.GameDetailVM.CurrentGameInfo != null ? ViewModelLocator.GameDetailVM.CurrentGameInfo.ID : 0), ViewModelLocator.UserInfoVM?.UserInfo);
            }
            GameLocalPath = "";
            CurrentSet = null;
            PlayText = OK;
            // Parses pid's text back into PlatTypeEnum to show its description.
            PlatTip = $"您已选择 [{((PlatTypeEnum)Enum.Parse(typeof(PlatTypeEnum), pid.ToString())).GetDescription()}] 启动游戏";
        }
        catch (Exception ex)
        {
            Log.Error(ex.ToString(), MethodBase.GetCurrentMethod().Name);
        }
    }

    /// <summary>
    /// Installs InstallFile and returns true once an installer has been launched or a zip has been
    /// extracted; a missing path, a missing file, a failed hash, an unsupported extension or a
    /// failed extraction returns false.
    /// </summary>
    private async Task<bool> UnZipInstall()
    {
        if (!string.IsNullOrWhiteSpace(InstallFile))
        {
            if (File.Exists(InstallFile))
            {
                // The hash is checked here only for game-only mode (empty platform list) and only
                // once per load, through unZipCheckedMD5; a failed check returns false, and
                // CheckMD5 has already reset the state.
                if (PlatformLists?.Count == 0 && !unZipCheckedMD5)
                {
                    bool md5Passed = await CheckMD5(InstallFile);
                    unZipCheckedMD5 = true;
                    if (!md5Passed)
                    {
                        return false;
                    }
                }

                string ext = Path.GetExtension(InstallFile).ToLower();
                if (ext == ".exe" || ext == ".msi")
                {
                    UnZipMess = GameInstalling;
                    PlayText = Installing;

                    // Keeps the installing caption on screen for two seconds, then launches the
                    // installer and closes the window.
                    await Task.Delay(2000);

                    // UseShellExecute is required so that an .msi opens through its shell
                    // association; a non-executable cannot be started directly.
                    Process.Start(new ProcessStartInfo(InstallFile) { UseShellExecute = true });
                    WinClose();
                    return true;
                }

                if (ext == ".zip")
                {
                    string installFileName = Path.GetFileNameWithoutExtension(InstallFile);

                    UnZipMess = GameInstalling;
                    PlayText = Installing;

                    // Ensures a trailing backslash before joining; for example, "D:\Games" and an
                    // archive "pkg.zip" give the target "D:\Games\pkg\".
                    UnZipPath = UnZipPath.EndsWith('\\') ? UnZipPath : UnZipPath + '\\';

                    // Extraction runs on a worker thread so the UI stays responsive while
                    // UnpackFiles works.
                    bool result = await Task.Run(() =>
                    {
                        return CommonHelper.Instance.UnpackFiles(InstallFile, UnZipPath + installFileName + '\\');
                    });

                    if (CurrentSet == PcDownloadSetEnum.Manual_Set.GetDescription())
                    {
                        CurrentSet = PcDownloadSetEnum.Onekey_Download.GetDescription();
                    }

                    if (result)
                    {
                        // A shortcut found in the extracted folder is copied to the desktop, named
                        // after the shortcut's file name without its extension.
                        var shortcut = CommonHelper.Instance.GetInstallShortcut(UnZipPath + installFileName);
                        if (shortcut != null)
                        {
                            CommonHelper.Instance.CreateDesktopShortcut(Path.GetFileNameWithoutExtension(shortcut.Value.Name), shortcut.Value.Path, UnZipPath + installFileName);
                        }
                        UnZipMess = "安装成功！关闭本窗口后自动打开安装目录。";
                        Log.Warning("[" + ViewModelLocator.GameDetailVM.CurrentGameInfo.Name + "]安装成功！关闭本窗口后自动打开安装目录。", MethodBase.GetCurrentMethod().Name);
                        PlayText = Close;
                        return true;
                    }
                    else
                    {
                        UnZipMess = "安装失败！请查看原因。";
                        Log.Warning("[" + ViewModelLocator.GameDetailVM.CurrentGameInfo.Name + "]安装失败！请查看原因。", MethodBase.GetCurrentMethod().Name);
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // The file is gone, so the window returns to the start-download state and reports
                // the missing path in UnZipMess.
                PlayStatus = 0;
                PlayText = StartDownload;
                UnZipPath = null;
                UnZipPathTip = null;
                UnZipMess = $"安装文件 [{InstallFile}] 不存在！";
                Log.Warning("安装文件[" + InstallFile + "]不存在！", MethodBase.GetCurrentMethod().Name);
                return false;
            }
        }
        else
        {
            PlayStatus = 0;
            PlayText = StartDownload;
            UnZipPath = null;
            UnZipPathTip = null;
            UnZipMess = null;
            Toast.Show("无安装文件路径！", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain), 2000);
            Log.Warning("无安装文件路径", MethodBase.GetCurrentMethod().Name);
            return false;
        }
    }

    /// <summary>
    /// Main action of the window. It validates the current choice, posts a click event, and then
    /// branches. With no platform list it starts, pauses or resumes the one-key download, installs,
    /// or saves the manual path. With a platform list it saves the manual path, saves a detected
    /// run platform, or downloads and installs the chosen platform's installer.
    /// </summary>
    private async void Confirm()
    {
        try
        {

            if (ViewModelLocator.GameDetailVM.CurrentGameInfo == null)
            {
                Log.Warning($"ViewModelLocator.GameDetailVM.CurrentGameInfo==null", MethodBase.GetCurrentMethod().Name);
                return;
            }

            BIControlType controlType = BIControlType.Confirm;
            BIControlFunType controlFunType = BIControlFunType.Copywriting;
            // Reduces to: Download when Platform is set, or when the platform list is empty and
            // the mode is one-key; Copywriting in every other case.
            if (PlatformLists?.Count == 0 || Platform != null)
            {
                if (CurrentSet == PcDownloadSetEnum.Onekey_Download.GetDescription() || Platform != null)
                {
                    controlFunType = BIControlFunType.Download;
                }
                else
                {
                    controlFunType = BIControlFunType.Copywriting;
                }
            }
            else
            {
                controlFunType = BIControlFunType.Copywriting;
            }
            string AreaType = ViewModelLocator.GameDetailVM.CurrentGameInfo?.Inland == 0 ? BIArea.Oversea.GetDescription() : BIArea.Mainland.GetDescription();
            OPLogHelper.PostOpLog(new ClickButtonEvent(new BIButtonExposeInfo(BIAppPage.GameList, BIShowWindowType.FastGameWin, controlType, controlFunType),
                BIAppPageLink.GameOptWin.GetDescription(), BIAreaType.All.GetDescription(), BIExposeSite.No.GetDescription(), "1", "", "", BIGameTerminal.PC.GetDescription(), AreaType,
                 "", ViewModelLocator.GameDetailVM.CurrentGameInfo != null ? ViewModelLocator.GameDetailVM.CurrentGameInfo.ID : 0), ViewModelLocator.UserInfoVM?.UserInfo);
            // Validation runs in this order: nothing chosen, manual mode without a path, one-key
            // direct download without a folder, and platform mode without a platform download
            // folder. The last check applies whenever CurrentSet is empty, including when a
            // detected platform is selected.
            if (string.IsNullOrWhiteSpace(PlatTypeID) && string.IsNullOrWhiteSpace(CurrentSet) && Platform == null)
            {
                if (PlatformLists?.Count > 0)
                {
                    Toast.Show("请选择平台或操作类型！", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
                }
                else
                {
                    Toast.Show("请选择操作类型！", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
                }
                return;
            }
            else if (CurrentSet == PcDownloadSetEnum.Manual_Set.GetDescription() && string.IsNullOrWhiteSpace(GameLocalPath))
            {
                Toast.Show("请选择游戏运行路径！", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
                return;
            }
            else if (CurrentSet == PcDownloadSetEnum.Onekey_Download.GetDescription() && string.IsNullOrWhiteSpace(GameDownloadPath) && ViewModelLocator.GameDetailVM.CurrentGameInfo?.DownloadType == (int)DownloadTypeEnum.DirectDl)
            {
                Toast.Show("请选择游戏下载路径！", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
                return;
            }
            else if (string.IsNullOrWhiteSpace(CurrentSet) && string.IsNullOrWhiteSpace(PlatDownloadPath))
            {
                Toast.Show("请选择平台下载路径！", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
                return;
            }

            if (!string.IsNullOrWhiteSpace(local_config.Path))
            {
                ViewModelLocator.GameDetailVM.StartGameText = "启动游戏";
            }

            // After a successful extraction the caption is Close; for example, UnZipPath
            // "D:\Games" and "pkg.zip" open "D:\Games\pkg" in Explorer.
            if (PlayText == Close)
            {
                string installFileName = Path.GetFileNameWithoutExtension(InstallFile);
                UnZipPath = UnZipPath.EndsWith('\\') ? UnZipPath : UnZipPath + '\\';
                Process.Start("explorer.exe", Path.GetDirectoryName(UnZipPath + installFileName + '\\'));
                WinClose();
                return;
            }
            // Clears the previous install message so the caption checks in the branches below
            // start from a clean state.
            UnZipMess = "";
            if (PlatformLists?.Count == 0)
            {
                if (CurrentSet == PcDownloadSetEnum.Onekey_Download.GetDescription())
                {
                    // StartInstall means a downloaded file is ready, so the button installs
                    // instead of downloading.
                    if (PlayText != StartInstall)
                    {
                        // Only DirectDl games are downloaded inside the app; other games with an
                        // address have that address opened through Explorer, and games without one
                        // get a toast.
                        if (ViewModelLocator.GameDetailVM.CurrentGameInfo?.DownloadType == (int)DownloadTypeEnum.DirectDl)
                        {
                            var pi = PackageInfos.FirstOrDefault(t => t.ID == ViewModelLocator.GameDetailVM.CurrentGameInfo?.ID);

                            // With no tracking entry, status 0 starts a new download. Any other
                            // status means the state is out of sync, so it is reset to the start
                            // state without starting anything.
                            if (pi == null)
                            {
                                if (PlayStatus == 0)
                                {
                                    int id = 0;
                                    if (ViewModelLocator.GameDetailVM.CurrentGameInfo != null)
                                    {
                                        id = ViewModelLocator.GameDetailVM.CurrentGameInfo.ID;
                                    }

                                    // Takes the first character as the drive letter; for example,
                                    // "D:\Games" gives "D".
                                    string drive = GameDownloadPath.Substring(0, 1);

                                    long spaceSize = CommonHelper.Instance.GetAvailableFreeSpaceOnDisk(drive);

                                    string downloadAddr = HttpUtility.UrlDecode(ViewModelLocator.GameDetailVM.CurrentGameInfo?.DownloadAddress);


                                    // Reads the remote size with a HEAD request on a worker thread
                                    // and compares it with the drive's free space; if the reported
                                    // length is larger, the download is not started.
                                    bool spaceEnough = await Task.Run(() =>
                                    {
                                        var netHeader = new NetHeadRequest(downloadAddr);
                                        netHeader.Fire();

                                        if (netHeader.ContentLength > spaceSize)
                                        {
                                            Toast.Show($"当前下载目标磁盘容量不足，请更换下载位置！", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
                                            return false;
                                        }
                                        return true;
                                    });
                                    if (!spaceEnough)
                                    {
                                        return;
                                    }

                                    // AddTask's return value is kept as the file to install later.
                                    // The callback runs when the download fails: it stops and
                                    // deletes the partial download for this ID and shows a retry
                                    // toast.
                                    InstallFile = ViewModelLocator.PcDMVM.AddTask(new OPGameInfo
                                    {
                                        ID = id,
                                        Name = ViewModelLocator.GameDetailVM.CurrentGameInfo?.Name,
                                        PackageName = ViewModelLocator.GameDetailVM.CurrentGameInfo?.PackageName,
                                        DownloadAddress = ViewModelLocator.GameDetailVM.CurrentGameInfo?.DownloadAddress,
                                        DownloadMD5 = ViewModelLocator.GameDetailVM.CurrentGameInfo?.DownloadMD5
                                    }, GameDownloadPath, () =>
                                    {
                                        if (PackageInfos?.Any(t => t.ID == id) == true)
                                        {
                                            var package_info = PackageInfos.FirstOrDefault(t => t.ID == id);

                                            StopDownload(package_info);

                                            Toast.Show(ViewModelLocator.GameDetailVM.CurrentGameInfo?.Name + "下载异常，请稍候重试！", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain), 2000);
                                        }
                                    });
                                    // The folder is persisted only after the task has been queued.
                                    SaveDownloadPath();
                                    PlayText = PauseDownload;
                                    PlayStatus = 1;

                                    OnPropertyChanged(nameof(CurrentSet));
                                }
                                else
                                {
                                    PlayStatus = 0;
                                    PlayText = StartDownload;
                                    UnZipPathTip = null;
                                    Log.Warning("PlayStatus:" + PlayStatus.ToString(), MethodBase.GetCurrentMethod().Name);
                                }
                            }
                            else
                            {
                                // With an existing entry, Confirm toggles: status 1 pauses (to 2),
                                // and any other status resumes (to 1).
                                if (PlayStatus == 1)
                                {
                                    var updateData = new OPGameInfo()
                                    {
                                        ID = pi.ID,
                                    };
                                    ViewModelLocator.PcDMVM.PauseTask(updateData);
                                    PlayText = ResumeDownload;
                                    PlayStatus = 2;
                                }
                                else
                                {
                                    var updateData = new OPGameInfo()
                                    {
                                        ID = pi.ID,
                                    };
                                    ViewModelLocator.PcDMVM.ResumeTask(updateData);
                                    PlayText = PauseDownload;
                                    PlayStatus = 1;
                                }
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(ViewModelLocator.GameDetailVM.CurrentGameInfo?.DownloadAddress))
                        {
                            // The address is wrapped in quotes so Explorer receives it as a single
                            // argument.
                            Process.Start("explorer.exe", "\"" + ViewModelLocator.GameDetailVM.CurrentGameInfo?.DownloadAddress + "\"");
                        }
                        else
                        {
                            Toast.Show("该游戏暂不提供下载，请在游戏官网或者第三方网站自行下载。", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
                        }
                    }
                    else
                    {
                        await UnZipInstall();
                    }
                }
                else
                {
                    SaveGamePath();
                }
            }
            else
            {
                if (CurrentSet == PcDownloadSetEnum.Manual_Set.GetDescription())
                {
                    SaveGamePath();
                }
                else
                {
                    // A selected platform is re-scanned before saving; if it is no longer
                    // detected, the user is told and the selection is cleared.
                    var pcPlat = PlatformLists.Any(t => t.ID == PlatTypeID);
                    if (pcPlat)
                    {
                        OPGamePlatformInfo opi = PlatformLists.FirstOrDefault(t => t.ID == PlatTypeID);

                        await CommonHelper.Instance.IsInstallPcPlat();

                        if (opi == null || !Platforms.Contains(opi.GameId))
                        {
                            Toast.Show("未扫描到安装" + ((PlatTypeEnum)Enum.Parse(typeof(PlatTypeEnum), PlatTypeID)).GetDescription() + "，请先下载该平台或手动设置路径！", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
                            PlatTypeID = null;
                            return;
                        }
                    }
                    // Without a platform to download, the selected PlatTypeID is saved as the run
                    // platform.
                    if (Platform == null || string.IsNullOrWhiteSpace(Platform.ID))
                    {
                        SaveGamePlat();
                    }
                    else
                    {
                        if (PlayText != StartInstall)
                        {
                            if (!string.IsNullOrWhiteSpace(Platform.DownloadUrl))
                            {
                                // The platform entry is matched by comparing the entry's numeric
                                // ID as text with Platform.ID.
                                var pi = PackageInfos.FirstOrDefault(t => t.ID.ToString() == Platform.ID);
                                if (pi == null)
                                {
                                    if (PlayStatus == 0)
                                    {
                                        string drive = PlatDownloadPath.Substring(0, 1);

                                        long spaceSize = CommonHelper.Instance.GetAvailableFreeSpaceOnDisk(drive);

                                        string downloadAddr = HttpUtility.UrlDecode(Platform.DownloadUrl);

                                        bool spaceEnough = await Task.Run(() =>
                                        {
                                            var netHeader = new NetHeadRequest(downloadAddr);
                                            netHeader.Fire();

                                            if (netHeader.ContentLength > spaceSize)
                                            {
                                                Toast.Show($"当前下载目标磁盘容量不足，请更换下载位置！", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
                                                return false;
                                            }
                                            return true;
                                        });
                                        if (!spaceEnough)
                                        {
                                            return;
                                        }

                                        // A non-numeric platform ID becomes task ID 0.
                                        int.TryParse(Platform.ID, out var pid);

                                        InstallFile = ViewModelLocator.PcDMVM.AddTask(new OPGameInfo
                                        {
                                            ID = pid,
                                            Name = Platform?.Name,
                                            PackageName = Platform?.PackageName,
                                            DownloadAddress = Platform.DownloadUrl
                                        }, PlatDownloadPath, () =>
                                        {
                                            if (PackageInfos?.Any(t => t.ID == pid) == true)
                                            {
                                                var package_info = PackageInfos.FirstOrDefault(t => t.ID == pid);

                                                StopDownload(package_info);

                                                Toast.Show(Platform?.Name + "下载异常，请稍候重试！", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain), 2000);
                                            }
                                        });


                                        PlayText = PauseDownload;
                                        PlayStatus = 1;
                                        OnPropertyChanged(nameof(CurrentSet));
                                        // Persists the platform download folder once the task has
                                        // been queued.
                                        SavePlatDownloadPath();
                                    }
                                }
                                else
                                {
                                    if (PlayStatus == 1)
                                    {
                                        var updateData = new OPGameInfo()
                                        {
                                            ID = pi.ID,
                                        };
                                        ViewModelLocator.PcDMVM.PauseTask(updateData);
                                        PlayText = ResumeDownload;
                                        PlayStatus = 2;
                                    }
                                    else
                                    {
                                        var updateData = new OPGameInfo()
                                        {
                                            ID = pi.ID,
                                        };
                                        ViewModelLocator.PcDMVM.ResumeTask(updateData);
                                        PlayText = PauseDownload;
                                        PlayStatus = 1;
                                    }
                                }
                            }
                            else
                            {
                                Toast.Show("该游戏平台暂不提供下载，请在游戏官网或者第三方网站自行下载。", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
                            }
                        }
                        else
                        {
                            await UnZipInstall();
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure leaves the caption at StartInstall, so the next Confirm goes straight to
            // UnZipInstall.
            UnZipMess = "安装异常";
            PlayText = StartInstall;
            Log.Error(ex.ToString(), MethodBase.GetCurrentMethod().Name);
        }
    }

    /// <summary>
    /// If a download for the current game or platform is tracked, closing asks for confirmation and
    /// stops it; Cancel keeps the window open. In every other case, including after an exception,
    /// the install fields are cleared and the window is closed.
    /// </summary>
    private async void WinClose()
    {
        try
        {
            if (ViewModelLocator.GameDetailVM.CurrentGameInfo != null)
            {
                // The game's own download is looked up first, and the platform installer download
                // only if there is none.
                PackageInfo pi = PackageInfos.FirstOrDefault(t => t.ID == ViewModelLocator.GameDetailVM.CurrentGameInfo?.ID);
                if (pi == null)
                {
                    pi = PackageInfos.FirstOrDefault(t => t.ID.ToString() == Platform?.ID);
                }
                if (pi != null)
                {
                    var result = await ViewModelLocator.MsgVM.ShowMsgWinAsync("关闭窗口会取消当前下载，是否确认？").ConfigureAwait(false);
                    if (result == MessageBoxResult.Cancel)
                    {
                        return;
                    }

                    StopDownload(pi);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("PCGameDownloadChoiceViewModel WinClose 异常：" + ex.ToString());
        }

        // Runs after the try block, so these fields are cleared and the window is closed even when
        // stopping the download threw.
        UnZipPathTip = "";
        UnZipPath = "";
        InstallFile = "";
        ViewModelLocator.GameDetailVM.LastGameInfoChanged(nameof(ViewModelLocator.GameDetailVM.CurrentGameInfo));
        WindowManagementHelper.WinClose(WindowsResources.PCGameDownloadChoiceWin);
    }

    /// <summary>
    /// Cancels a tracked download: it pauses an active one in PcDMVM, resets the caption and
    /// status, drops the entry and task, and then deletes the partial file. Callers in this class
    /// do not await it, so the deletion retries continue after the caller has moved on.
    /// </summary>
    public async Task StopDownload(PackageInfo pi)
    {
        try
        {
            if (pi == null)
            {
                Log.Logger.Warning("pi == null", MethodBase.GetCurrentMethod().Name);
                return;
            }
            // Only status 1 is paused here; a paused download (status 2) goes straight to removal.
            if (PlayStatus == 1)
            {
                var updateData = new OPGameInfo()
                {
                    ID = pi.ID
                };
                ViewModelLocator.PcDMVM.PauseTask(updateData);
            }
            PlayStatus = 0;
            // Start-download caption in one-key or platform-installer mode, OK otherwise.
            PlayText = CurrentSet == PcDownloadSetEnum.Onekey_Download.GetDescription() || Platform != null ? StartDownload : OK;
            UnZipPathTip = null;
            PackageInfos.Remove(pi);
            CurPackageInfo = null;
            ViewModelLocator.PcDMVM.RemoveTask(new OPGameInfo { ID = pi.ID });

            // Same five-attempt, 500 ms retry deletion as in the completion handler; the finally
            // block's increment bounds it.
            if (pi.PathFileName.Count > 0 && Directory.Exists(Path.GetDirectoryName(pi.PathFileName[0])))
            {
                int delCount = 1;
                while (delCount < 6)
                {
                    await Task.Delay(500).ConfigureAwait(false);
                    try
                    {
                        if (File.Exists(pi.PathFileName[0]))
                        {
                            File.Delete(pi.PathFileName[0]);
                            if (File.Exists(pi.PathFileName[0]))
                            {
                                continue;
                            }
                            else
                            {
                                delCount = 6;
                                break;
                            }
                        }
                        else
                        {
                            delCount = 6;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"StopDownload [{pi.GameName}]删除文件[{pi.PathFileName[0]}]异常，失败次数{delCount}:" + ex.ToString());
                        continue;
                    }
                    finally
                    {
                        delCount++;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex.ToString(), MethodBase.GetCurrentMethod().Name);
        }
    }

    /// <summary>
    /// Resets per-window state on load and picks the initial mode. A saved manual path wins, then a
    /// saved run platform if it is detected, then the first detected platform in the list. A game
    /// without a platform list defaults to one-key when it has a download address and to manual
    /// otherwise.
    /// </summary>
    private async void CurrentGameInit(object win)
    {
        try
        {
            checkedMD5 = false;
            unZipCheckedMD5 = false;
            UnZipMess = null;
            UnZipPathTip = null;
            UnZipPath = null;
            Platform = null;
            PlatTip = null;
            PlatTypeID = null;
            PlayStatus = 0;
            var pi = PackageInfos.FirstOrDefault(t => t.ID == ViewModelLocator.GameDetailVM.CurrentGameInfo?.ID);

            if (pi != null)
            {
                CurPackageInfo = pi;
                // A finished entry restored at 100 is shown from 0 again.
                if (CurPackageInfo.Progress == 100)
                {
                    CurPackageInfo.Progress = 0;
                }
            }
            else
            {
                CurPackageInfo = new PackageInfo();
            }

            // Saved download folders fall back to the app-wide AivmDownloadPath when none is
            // stored.
            GameDownloadPath = ViewModelLocator.LocalGameVM.GetPcGameDownloadPathConfig();
            if (string.IsNullOrWhiteSpace(GameDownloadPath))
            {
                GameDownloadPath = ViewModelLocator.AppSettingVM.AivmDownloadPath;
            }
            PlatDownloadPath = ViewModelLocator.LocalGameVM.GetPcPlatDownloadPathConfig();
            if (string.IsNullOrWhiteSpace(PlatDownloadPath))
            {
                PlatDownloadPath = ViewModelLocator.AppSettingVM.AivmDownloadPath;
            }

            local_config = ViewModelLocator.LocalGameVM.GetLocalGameInfo(ViewModelLocator.GameDetailVM.CurrentGameInfo?.ID.ToString());

            if (!string.IsNullOrWhiteSpace(local_config?.Path))
            {
                GameLocalPath = local_config.Path;
                CurrentSet = PcDownloadSetEnum.Manual_Set.GetDescription();
                PlatTypeID = null;
            }
            else
            {
                // A saved platform other than None is kept only if the scan still detects it;
                // otherwise the selection and tip are cleared.
                if (local_config?.RunPlat != null && local_config?.RunPlat != PlatTypeEnum.None)
                {
                    GameLocalPath = "";
                    CurrentSet = null;
                    PlatTypeID = ((int)local_config.RunPlat).ToString();
                    var opi = PlatformLists.FirstOrDefault(t => t.ID == PlatTypeID);

                    await CommonHelper.Instance.IsInstallPcPlat();

                    if (!string.IsNullOrWhiteSpace(PlatTypeID) && opi != null && Platforms.Contains(opi.GameId))
                    {
                        PlatTip = $"您已选择 [{((PlatTypeEnum)(Enum.Parse(typeof(PlatTypeEnum), PlatTypeID))).GetDescription()}] 启动游戏";
                    }
                    else
                    {
                        PlatTypeID = null;
                        PlatTip = null;
                    }
                }
                else
                {
                    GameLocalPath = "";
                    if (PlatformLists?.Count > 0)
                    {
                        // Scans PlatformLists in order and selects the first platform whose GameId
                        // is in Platforms.
                        for (int i = 0; i < PlatformLists.Count; i++)
                        {
                            int.TryParse(PlatformLists[i].ID, out var pid);

                            if (PlatformLists.Any(t => t.ID == pid.ToString()))
                            {
                                OPGamePlatformInfo opi = PlatformLists.FirstOrDefault(t => t.ID == pid.ToString());
                                if (opi != null && Platforms.Contains(opi.GameId))
                                {
                                    PlatTypeID = pid.ToString();
                                    CurrentSet = null;
                                    GameLocalPath = "";
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // CurrentSet is not reset at the top of this method, so a value from the
                        // previous load survives; one-key is chosen only when it is empty and the
                        // game has a download address.
                        if (string.IsNullOrWhiteSpace(CurrentSet))
                        {
                            if (!string.IsNullOrWhiteSpace(ViewModelLocator.GameDetailVM.CurrentGameInfo?.DownloadAddress))
                            {
                                CurrentSet = PcDownloadSetEnum.Onekey_Download.GetDescription();
                                PlatTypeID = null;
                            }
                        }
                        // One-key without any download address falls back to manual mode.
                        if (string.IsNullOrWhiteSpace(ViewModelLocator.GameDetailVM.CurrentGameInfo?.DownloadAddress) && CurrentSet == PcDownloadSetEnum.Onekey_Download.GetDescription())
                        {
                            CurrentSet = PcDownloadSetEnum.Manual_Set.GetDescription();
                            PlatTypeID = null;
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(PlatTypeID))
                    {
                        var opi = PlatformLists.FirstOrDefault(t => t.ID == PlatTypeID);

                        await CommonHelper.Instance.IsInstallPcPlat();

                        if (opi != null && Platforms.Contains(opi.GameId))
                        {
                            PlatTip = $"您已选择 [{((PlatTypeEnum)(Enum.Parse(typeof(PlatTypeEnum), PlatTypeID))).GetDescription()}] 启动游戏";
                        }
                        else
                        {
                            PlatTypeID = null;
                            PlatTip = null;
                        }
                    }
                    else
                    {
                        PlatTip = null;
                    }
                }
            }

            // Only one-key mode gets the download caption and an existing-file check; the MD5
            // check is done only for game downloads.
            if (CurrentSet == PcDownloadSetEnum.Onekey_Download.GetDescription())
            {
                PlayText = StartDownload;
                UnZipPathTip = null;
                if (PlatformLists?.Count == 0)
                {
                    CheckIsUnZip(GameDownloadPath, true);
                }
                else
                {
                    CheckIsUnZip(PlatDownloadPath);
                }
            }
            else
            {
                PlayText = OK;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex.ToString(), MethodBase.GetCurrentMethod().Name);
        }
    }

    /// <summary>
    /// Looks in DownloadPath for the file named at the end of the URL-decoded download address,
    /// preferring the game's address over Platform.DownloadUrl. If the file is found, the hash may
    /// be checked and the button switches to install. For example, "D:\Games" and an address ending
    /// in "Game%20Setup.zip" give "D:\Games\Game Setup.zip".
    /// </summary>
    private async void CheckIsUnZip(string DownloadPath, bool isCheckMD5 = false)
    {
        string folderName = Path.GetFullPath(DownloadPath + '\\');
        string DownloadAddress = HttpUtility.UrlDecode(ViewModelLocator.GameDetailVM.CurrentGameInfo?.DownloadAddress);
        if (string.IsNullOrWhiteSpace(DownloadAddress))
        {
            if (!string.IsNullOrWhiteSpace(Platform?.DownloadUrl))
            {
                DownloadAddress = HttpUtility.UrlDecode(Platform?.DownloadUrl);
            }
        }
        string downloadFile = folderName + Path.GetFileName(DownloadAddress);
        if (File.Exists(downloadFile))
        {
            // Hashes at most once per window load, and only when the caller asks; a mismatch
            // returns early because CheckMD5 has already deleted the file and reset the state.
            if (isCheckMD5 && !checkedMD5)
            {
                bool md5Passed = await CheckMD5(downloadFile);
                checkedMD5 = true;
                if (!md5Passed)
                {
                    return;
                }
            }

            // Switches to install mode only when no install message is shown and no download is
            // running; zip files also preset the extraction folder to DownloadPath.
            if (string.IsNullOrWhiteSpace(UnZipMess) && PlayStatus == 0)
            {
                PlayText = StartInstall;
                InstallFile = downloadFile;
                string ext = Path.GetExtension(InstallFile).ToLower();
                if (ext == ".zip")
                {
                    UnZipPath = DownloadPath;
                    UnZipPathTip = $"将会安装至 {UnZipPath}";
                }
            }
        }
        else
        {
            // No file at the expected path, so the button offers a download again and no install
            // tip is shown.
            PlayText = StartDownload;
            UnZipPathTip = null;
        }
    }

    /// <summary>
    /// Returns true when the game has no DownloadMD5 or the hash matches. While hashing on a worker
    /// thread, UnZipMess shows a verifying message and is restored afterwards. On mismatch the file
    /// is deleted and the window returns to the start-download state.
    /// </summary>
    private async Task<bool> CheckMD5(string filePath)
    {
        if (!string.IsNullOrWhiteSpace(ViewModelLocator.GameDetailVM.CurrentGameInfo.DownloadMD5))
        {
            var hashMD5 = HashMD5.Create();

            var prevUnZipMess = UnZipMess;
            UnZipMess = "文件校验中";
            var md5 = await Task.Run(() =>
            {
                return hashMD5.CalculateMD5(filePath, FileAccess.Read, FileShare.ReadWrite).ToLower();
            });
            // A finished check moves manual mode to one-key mode.
            if (CurrentSet == PcDownloadSetEnum.Manual_Set.GetDescription())
            {
                CurrentSet = PcDownloadSetEnum.Onekey_Download.GetDescription();
            }
            UnZipMess = prevUnZipMess;

            var source = ViewModelLocator.GameDetailVM.CurrentGameInfo.DownloadMD5;

            Log.Information($"[{ViewModelLocator.GameDetailVM.CurrentGameInfo.Name}]源md5:{source},下载md5:{md5}");

            // As in the completion handler, the lowercased hash must equal DownloadMD5 exactly, so
            // the stored value must be lowercase.
            if (md5 != source)
            {
                await Task.Run(() =>
                {
                    return DirectoryHelper.FileDel(filePath, 1000);
                });

                PlayText = StartDownload;
                PlayStatus = 0;
                UnZipPath = null;
                UnZipPathTip = null;

                UnZipMess = null;
                Log.Warning($@"[{ViewModelLocator.GameDetailVM.CurrentGameInfo.Name}]文件校验失败，已删除下载文件！");
                Toast.Show($@"[{ViewModelLocator.GameDetailVM.CurrentGameInfo.Name}]文件校验失败，已删除下载文件！", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Logs the click, asks before cancelling a tracked download for the game, and then lets the
    /// user pick the executable, shortcut or URL file. A chosen file switches the mode to manual.
    /// </summary>
    private async void OpenGamePath()
    {
        try
        {
            int id = ViewModelLocator.GameDetailVM.CurrentGameInfo == null ? 0 : ViewModelLocator.GameDetailVM.CurrentGameInfo.ID;
            BIButtonExposeInfo buttonExposeInfo = new BIButtonExposeInfo(BIAppPage.GameList, BIShowWindowType.noCache, BIControlType.OtherlauncherPath, BIControlFunType.Jump);
            // Unlike the other handlers, Inland values other than 0 and 1 give an empty area
            // string.
            string AreaType = ViewModelLocator.GameDetailVM.CurrentGameInfo?.Inland == 0 ? BIArea.Oversea.GetDescription() : ViewModelLocator.GameDetailVM.CurrentGameInfo?.Inland == 1 ? BIArea.Mainland.GetDescription() : "";
            OPLogHelper.PostOpLog(new ClickButtonEvent(buttonExposeInfo,
                BIAppPageLink.GameOptWin.GetDescription(), BIAreaType.All.GetDescription(), BIExposeSite.No.GetDescription(), ViewModelLocator.GameDetailVM.CurrentGameInfo?.ExposeSort,
                ViewModelLocator.GameDetailVM.CurrentGameInfo?.Name, ViewModelLocator.GameDetailVM.CurrentGameInfo?.PackageName, BIGameTerminal.PC.GetDescription(), AreaType,
                 "", id, Array.Empty<BIAppSettingConfigType>()), ViewModelLocator.UserInfoVM?.UserInfo);

            if (ViewModelLocator.GameDetailVM.CurrentGameInfo != null)
            {
                PackageInfo pi = PackageInfos.FirstOrDefault(t => t.ID == ViewModelLocator.GameDetailVM.CurrentGameInfo?.ID);

                if (pi != null)
                {
                    var result = await ViewModelLocator.MsgVM.ShowMsgWinAsync("手动设置路径会取消当前下载进度，是否确认？").ConfigureAwait(false);
                    if (result == MessageBoxResult.Cancel)
                    {
                        return;
                    }

                    StopDownload(pi);
                }
            }
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // DereferenceLinks is false, so picking a .lnk returns the shortcut's own path
                // rather than its target; CheckFileExists is false, so a typed path is accepted
                // even if no such file exists.
                var ofd = new WinForms.OpenFileDialog
                {
                    CheckFileExists = false,
                    DereferenceLinks = false,
                    Title = "请选择文件",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) ?? "",
                    Filter = "exe文件(*.exe)、url文件、快捷方式文件|*.url;*.exe;*.lnk|所有文件|*.*",
                    RestoreDirectory = false
                };
                var result = ofd.ShowDialog();//显示文件路径选择器

                if (result == WinForms.DialogResult.OK)
                {
                    GameLocalPath = ofd.FileName;
                    if (CurrentSet != PcDownloadSetEnum.Manual_Set.GetDescription())
                    {
                        CurrentSet = PcDownloadSetEnum.Manual_Set.GetDescription();
                    }
                }
            });
        }
        catch (Exception ex)
        {
            Log.Error(ex.ToString(), MethodBase.GetCurrentMethod().Name);
        }
    }

    /// <summary>
    /// Picking a new game download folder re-runs the existing-file check with hashing; picking the
    /// same folder does nothing.
    /// </summary>
    private void OpenGameDownload()
    {
        try
        {
            WinForms.FolderBrowserDialog folderBrowserDialog = new WinForms.FolderBrowserDialog();
            folderBrowserDialog.Description = ChoosePath;

            if (folderBrowserDialog.ShowDialog() == WinForms.DialogResult.OK)
            {
                if (GameDownloadPath != folderBrowserDialog.SelectedPath)
                {
                    GameDownloadPath = folderBrowserDialog.SelectedPath;
                    CheckIsUnZip(GameDownloadPath, true);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex.ToString(), MethodBase.GetCurrentMethod().Name);
        }
    }

    /// <summary>
    /// Logs the click, then lets the user pick the platform download folder; a changed folder
    /// re-runs the existing-file check without hashing.
    /// </summary>
    private void OpenPlatDownload()
    {
        try
        {
            int id = ViewModelLocator.GameDetailVM.CurrentGameInfo == null ? 0 : ViewModelLocator.GameDetailVM.CurrentGameInfo.ID;
            BIButtonExposeInfo buttonExposeInfo = new BIButtonExposeInfo(BIAppPage.GameList, BIShowWindowType.noCache, BIControlType.PlatformDownloadPath, BIControlFunType.Jump);
            string AreaType = ViewModelLocator.GameDetailVM.CurrentGameInfo?.Inland == 0 ? BIArea.Oversea.GetDescription() : ViewModelLocator.GameDetailVM.CurrentGameInfo?.Inland == 1 ? BIArea.Mainland.GetDescription() : "";
            OPLogHelper.PostOpLog(new ClickButtonEvent(buttonExposeInfo,
                BIAppPageLink.GameOptWin.GetDescription(), BIAreaType.All.GetDescription(), BIExposeSite.No.GetDescription(), ViewModelLocator.GameDetailVM.CurrentGameInfo?.ExposeSort,
                ViewModelLocator.GameDetailVM.CurrentGameInfo?.Name, ViewModelLocator.GameDetailVM.CurrentGameInfo?.PackageName, BIGameTerminal.PC.GetDescription(), AreaType,
                 "", id, Array.Empty<BIAppSettingConfigType>()), ViewModelLocator.UserInfoVM?.UserInfo);

            WinForms.FolderBrowserDialog folderBrowserDialog = new WinForms.FolderBrowserDialog();
            folderBrowserDialog.Description = ChoosePath;

            if (folderBrowserDialog.ShowDialog() == WinForms.DialogResult.OK)
            {
                if (PlatDownloadPath != folderBrowserDialog.SelectedPath)
                {
                    PlatDownloadPath = folderBrowserDialog.SelectedPath;
                    CheckIsUnZip(PlatDownloadPath);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex.ToString(), MethodBase.GetCurrentMethod().Name);
        }
    }

    /// <summary>
    /// Saves the manual path as this game's run target. It first cancels a tracked download after
    /// confirmation, then strips invisible characters, clears RunPlat, persists the config, adds
    /// the game to the library and closes the window.
    /// </summary>
    private async void SaveGamePath()
    {
        try
        {
            if (ViewModelLocator.GameDetailVM.CurrentGameInfo != null)
            {
                PackageInfo pi = PackageInfos.FirstOrDefault(t => t.ID == ViewModelLocator.GameDetailVM.CurrentGameInfo?.ID);

                if (pi != null)
                {
                    var result = await ViewModelLocator.MsgVM.ShowMsgWinAsync("手动设置路径会取消当前下载进度，是否确认？").ConfigureAwait(false);
                    if (result == MessageBoxResult.Cancel)
                    {
                        return;
                    }

                    StopDownload(pi);
                }
            }

            if (!string.IsNullOrWhiteSpace(GameLocalPath))
            {
                // \p{C} matches control, format, private-use and unassigned characters; for
                // example, an invisible left-to-right mark that is often pasted in front of a
                // copied path is removed.
                Regex ctrl = new Regex(@"[\p{C}]", RegexOptions.Compiled);

                GameLocalPath = ctrl.Replace(GameLocalPath, string.Empty);
            }

            if (local_config != null)
            {
                local_config.Path = GameLocalPath;
                local_config.RunPlat = PlatTypeEnum.None;
                ViewModelLocator.LocalGameVM.SetLocalGameConfig(local_config);
                PlatTypeID = null;
            }
            ViewModelLocator.LocalGameVM.InsertLocalGameInfo(ViewModelLocator.GameDetailVM.CurrentGameInfo, 0);
            ViewModelLocator.LocalGameVM.GameInfoChanged(nameof(ViewModelLocator.LocalGameVM.LocalGameInfoSource));
            Toast.Show("该游戏已设置运行路径为" + local_config.Path, WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
            WinClose();
        }
        catch (Exception ex)
        {
            Log.Error(ex.ToString(), MethodBase.GetCurrentMethod().Name);
        }
    }

    /// <summary>
    /// Saves the selected platform as the run platform and clears the manual path. An empty
    /// PlatTypeID makes Enum.Parse throw, which is caught and logged, and the window then stays
    /// open.
    /// </summary>
    private void SaveGamePlat()
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(PlatTypeID))
            {
                Regex ctrl = new Regex(@"[\p{C}]", RegexOptions.Compiled);

                PlatTypeID = ctrl.Replace(PlatTypeID, string.Empty);
            }

            if (local_config != null)
            {
                local_config.RunPlat = (PlatTypeEnum)Enum.Parse(typeof(PlatTypeEnum), PlatTypeID);
                local_config.Path = "";
                GameLocalPath = "";
                ViewModelLocator.LocalGameVM.SetLocalGameConfig(local_config);
                OnPropertyChanged(nameof(PlatTypeID));
            }
            Toast.Show("该游戏已设置运行平台为" + local_config.RunPlat.GetDescription(), WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
            WinClose();
        }
        catch (Exception ex)
        {
            Log.Error(ex.ToString(), MethodBase.GetCurrentMethod().Name);
        }
    }

    /// <summary>
    /// Persists the game download folder after removing invisible \p{C} characters, so the saved
    /// value matches what CheckIsUnZip will look in.
    /// </summary>
    private void SaveDownloadPath()
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(GameDownloadPath))
            {
                Regex ctrl = new Regex(@"[\p{C}]", RegexOptions.Compiled);

                GameDownloadPath = ctrl.Replace(GameDownloadPath, string.Empty);
            }

            ViewModelLocator.LocalGameVM.SetPcGameDownloadPathConfig(GameDownloadPath);
        }
        catch (Exception ex)
        {
            Log.Error(ex.ToString(), MethodBase.GetCurrentMethod().Name);
        }
    }

    /// <summary>
    /// Same cleanup and persistence as SaveDownloadPath, but for the platform download folder.
    /// </summary>
    private void SavePlatDownloadPath()
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(PlatDownloadPath))
            {
                Regex ctrl = new Regex(@"[\p{C}]", RegexOptions.Compiled);

                PlatDownloadPath = ctrl.Replace(PlatDownloadPath, string.Empty);
            }

            ViewModelLocator.LocalGameVM.SetPcPlatDownloadPathConfig(PlatDownloadPath);
        }
        catch (Exception ex)
        {
            Log.Error(ex.ToString(), MethodBase.GetCurrentMethod().Name);
        }
    }
}
