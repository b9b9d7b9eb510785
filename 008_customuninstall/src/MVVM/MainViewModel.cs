/*
 * Runs an uninstall dialog for a product that may include a virtual machine. The constructor opens
 * the shared MMKV settings store, configures the network layer and creates the commands the window
 * binds to. Confirming uninstall runs one serialized sequence: it posts a usage event, prunes
 * settings and caches, and optionally stops the VM and removes its folders and driver. It then
 * collects logs and hardware and service reports into a temp folder, zips and uploads them, and
 * submits feedback that carries the uploaded file's URL. Steps that read stored values run before
 * the store is cleared, and log and upload failures are only logged.
 */
using AivmLib;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using opaccelerlib;
using opaccelerlib.Extension;
using opaccelerlib.Model;
using opaccelerlib.NetService;
using opaccelerlib.NetService.Enum;
using opaccelerlib.NetService.Model;
using opaccelerlib.OpLog;
using opaccelerlib.OpLog.Model;
using Qiniu.Http;
using Qiniu.Storage;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Application = System.Windows.Forms.Application;

namespace custom_uninstall.MVVM
{
    /// <summary>
    /// View model for the main uninstall window: property setters raise change notifications for
    /// binding, and the commands carry out load, close, cancel, reason selection and the uninstall
    /// itself.
    /// </summary>
    public class MainViewModel : ObservableObject
    {
        public ICommand MainWinClosedCommand { get; set; }
        public ICommand MainWinLoadedCommand { get; set; }

        public ICommand ConfirmUnInstallCommand { get; set; }

        public ICommand CancelCommand { get; set; }
        public ICommand CheckUninstallTypeCommand { get; set; }
        public ICommand UnCheckUninstallTypeCommand { get; set; }

        #region UnInstall
        /// <summary>
        /// Set to true at the start of the confirm command; the later steps check it as their gate.
        /// </summary>
        private bool _UnInstall;
        /// <summary>
        /// Defaults to true, so VM teardown and the final store wipe run unless the view clears
        /// this first.
        /// </summary>
        private bool _UnInstallAivm = true;
        /// <summary>
        /// Defaults to true, so local user configuration is cleared at the end unless the view
        /// unchecks it.
        /// </summary>
        private bool _ClearUserConfig = true;
        private string _UnInstallMsg;
        /// <summary>
        /// True while the confirm sequence runs, reset to false just before the window closes.
        /// </summary>
        private bool _UnInstalling;

        /// <summary>
        /// An AutoResetEvent that starts signaled: the first confirm passes WaitOne at once and
        /// resets it, so a second confirm waits until Set is called at the end of the first run.
        /// </summary>
        private readonly EventWaitHandle uninstallHandle = new AutoResetEvent(true);

        public bool UnInstall
        {
            get { return _UnInstall; }
            set { SetProperty(ref _UnInstall, value, nameof(UnInstall)); }
        }

        public bool UnInstallAivm
        {
            get { return _UnInstallAivm; }
            set { SetProperty(ref _UnInstallAivm, value, nameof(UnInstallAivm)); }
        }

        public string UnInstallMsg
        {
            get { return _UnInstallMsg; }
            set { SetProperty(ref _UnInstallMsg, value, nameof(UnInstallMsg)); }
        }
        public bool UnInstalling
        {
            get { return _UnInstalling; }
            set
            {
                SetProperty(ref _UnInstalling, value, nameof(UnInstalling));
            }
        }
        #endregion

        #region Uninstalled

        private string _UnInstallTitle;
        #endregion
        #region NormalFeedback

        /// <summary>
        /// Selected uninstall reasons joined by underscores, e.g. "a_b"; it is sent with both the
        /// feedback request and the feedback event.
        /// </summary>
        private string _UninstallType;
        private string _ContactWay;
        /// <summary>
        /// Sent to the feedback request as 1 when true and 0 when false.
        /// </summary>
        private bool _IsHopeUsContact;
        /// <summary>
        /// Free-text description; the feedback request gets "-" when it is blank and the event gets
        /// "" when it is null.
        /// </summary>
        private string _Describe;

        public string UnInstallTitle
        {
            get { return _UnInstallTitle; }
            set { SetProperty(ref _UnInstallTitle, value, nameof(UnInstallTitle)); }
        }
        public string UninstallType
        {
            get { return _UninstallType; }
            set { SetProperty(ref _UninstallType, value, nameof(UninstallType)); }
        }


        public string ContactWay
        {
            get { return _ContactWay; }
            set { SetProperty(ref _ContactWay, value, nameof(ContactWay)); }
        }

        public bool IsHopeUsContact
        {
            get { return _IsHopeUsContact; }
            set { SetProperty(ref _IsHopeUsContact, value, nameof(IsHopeUsContact)); }
        }
        public string Describe
        {
            get { return _Describe; }
            set { SetProperty(ref _Describe, value, nameof(Describe)); }
        }

        public bool ClearUserConfig
        {
            get { return _ClearUserConfig; }
            set { SetProperty(ref _ClearUserConfig, value, nameof(ClearUserConfig)); }
        }
        #endregion

        /// <summary>
        /// The MMKV store is initialized at the config path in multi-process mode and handed to
        /// OPNetGlobalSetting before the commands are created, because every later step reads and
        /// writes OPNetGlobalSetting.MK.
        /// </summary>
        public MainViewModel()
        {
            var ver = AppHelper.GetVersion();
            Alampy.ManagedMmkv.Mmkv.Init(AppHelper.GetConfigPath(), Alampy.ManagedMmkv.MmkvLogLevel.Debug);
            OPNetGlobalSetting.SetMmkv(Alampy.ManagedMmkv.Mmkv.Default(Alampy.ManagedMmkv.MmkvMode.MultiProcess, "app"));

            OPNetGlobalSetting.OPSettingIni(ver, AppHelper.GetLastChannel(), AppHelper.GetLastChannelNumber(), AppHelper.GetShortVersionNumber(),InstallerSource.FromLauncherUninstall, AppHelper.GetLastChannel(), AppHelper.GetLastSubChannel(), AppHelper.GetFirstChannel());
            UnInstallTitle = "是否要卸载 " + AppHelper.GetProductName() + " ?";
            // On load, UninstallType is reset to an empty string; the check handlers call Contains
            // on it, which throws (and is only logged) while it is still null.
            MainWinLoadedCommand = new RelayCommand<RoutedEventArgs>((e) =>
             {
                 UninstallType = "";
                 WindowManagementHelper.AddWin(e.Source as MainWindow, custom_uninstall.UI.WindowsResources.MainWin);
             });
            MainWinClosedCommand = new RelayCommand<object>((e) =>
            {
                WindowManagementHelper.WinClose(custom_uninstall.UI.WindowsResources.MainWin);
            });

            // Async command, so the window stays responsive. Because of ConfigureAwait(false) on
            // the first await, the rest of the sequence may continue on a thread-pool thread,
            // including the property setters.
            ConfirmUnInstallCommand = new RelayCommand(async () =>
             {
                 await Task.Run(() =>
                 {
                     // The wait blocks a pool thread rather than the UI thread while an earlier
                     // uninstall is still running.
                     uninstallHandle.WaitOne();
                 }).ConfigureAwait(false);
                 UnInstall = true;
                 UnInstalling = true;
                 // Awaited so the last-game event is sent before any settings are pruned below.
                 await OPLogHelper.PostOpLogWaitAsync(new LastAccGame(AppHelper.GetLastAccInfo()));
                 if (UnInstall)
                 {
                     // Images cached under the config path are deleted first, and only when that
                     // folder exists.
                     string img_download_path = AppHelper.GetConfigPath() + "\\images\\";
                     if (Directory.Exists(img_download_path))
                     {
                         DirectoryHelper.DeleteFolder(img_download_path);
                     }

                     // Every LocalSettingEnum member is removed from the store except those in
                     // exclude_list. The install path, download path, agreement flags, skin, updater state and
                     // kept log paths survive because later steps still read them.
                     var needClearValue = Enum.GetValues(typeof(LocalSettingEnum)).Cast<LocalSettingEnum>().ToList();
                     var exclude_list = new List<LocalSettingEnum>() {
                        LocalSettingEnum.ALDownLoadPath,
                        LocalSettingEnum.AgencyState,
                        LocalSettingEnum.KeepLogBootLogPath,
                        LocalSettingEnum.KeepLogVMLogPath,
                        LocalSettingEnum.KeepLogVMVBOXLogPath,
                        LocalSettingEnum.KeepLogVMVBOXLogPADPath,
                        LocalSettingEnum.Terms_,
                        LocalSettingEnum.Privacy_,
                        LocalSettingEnum.VMROMInstalledPath,
                        LocalSettingEnum.OneClickNet,
                        LocalSettingEnum.LastSelectedSkin,
                        LocalSettingEnum.ALUpdateProcess_PID,
                        LocalSettingEnum.ALUpdatePath,
                        LocalSettingEnum.UploadRT
                     };
                     // Exclusion is by enum value; the store keys themselves are the enum
                     // descriptions from GetDescription, not the enum names.
                     needClearValue.RemoveAll(x => exclude_list.Contains(x));
                     OPNetGlobalSetting.MK.RemoveAll(needClearValue.Select(x => x.GetDescription()));
                 }


                 // This block runs on a pool thread, and each step reports progress through
                 // UnInstallMsg.
                 if (UnInstall && UnInstallAivm)//如果安装过虚拟机需要执行额外的卸载动作
                 {
                     await Task.Run(() =>
                     {
                         // With no stored install path, both paths become just "\vms" and "\apks".
                         // The Exists, IsRootPath and IsNested checks below then decide whether
                         // anything is deleted.
                         string vms_cache_path = OPNetGlobalSetting.MK?.GetStringOrDefault(LocalSettingEnum.VMROMInstalledPath.GetDescription(), "") + @"\vms";
                         string apks_cache_path = OPNetGlobalSetting.MK?.GetStringOrDefault(LocalSettingEnum.VMROMInstalledPath.GetDescription(), "") + @"\apks";

                         bool running;
                         // The headless VM processes and the service are killed before their
                         // folders are deleted; the running flag is not read afterwards.
                         AivmHelper.Instance.KillHeadless(out running);
                         AivmHelper.Instance.KillAivmSvc();
                         // A folder is deleted only if it exists, is not a drive root, and
                         // IsNested does not report it against the current directory.
                         if (Directory.Exists(vms_cache_path) && !DirectoryHelper.IsRootPath(vms_cache_path) && !DirectoryHelper.IsNested(Directory.GetCurrentDirectory(), vms_cache_path))
                         {
                             UnInstallMsg = "正在卸载虚拟机ROM...";
                             DirectoryHelper.DeleteFolder(vms_cache_path);
                         }

                         if (Directory.Exists(apks_cache_path) && !DirectoryHelper.IsRootPath(apks_cache_path) && !DirectoryHelper.IsNested(Directory.GetCurrentDirectory(), apks_cache_path))
                         {
                             UnInstallMsg = "正在清理虚拟机下载缓存...";
                             DirectoryHelper.DeleteFolder(apks_cache_path);
                         }

                         // Readable here because ALDownLoadPath was kept when the store was
                         // pruned. Unlike the lines above, this access to MK is not
                         // null-conditional.
                         string ALDownloadPath = OPNetGlobalSetting.MK.GetStringOrDefault(LocalSettingEnum.ALDownLoadPath.GetDescription(), "");
                         if (Directory.Exists(ALDownloadPath) && !DirectoryHelper.IsRootPath(ALDownloadPath) && !DirectoryHelper.IsNested(Directory.GetCurrentDirectory(), ALDownloadPath))
                         {
                             UnInstallMsg = "正在清理下载目录...";
                             DirectoryHelper.DeleteFolder(ALDownloadPath);
                         }

                         // The driver is uninstalled last, after the processes are stopped and the
                         // files are removed.
                         UnInstallMsg = "正在卸载虚拟机驱动...";
                         AivmHelper.Instance.UnInstallDriver();
                     });
                 }
                 // ADB is released whether or not the VM teardown ran.
                 await ADBHelper.Instance.ReleaseADB();
                 UnInstallMsg = "提交卸载反馈中...";
                 // Feedback catches and logs its own exceptions, so a failed log collection or
                 // upload does not stop the rest of the uninstall.
                 await Feedback();
                 // This wipes the whole store, including the keys that were excluded
                 // above. It runs only after Feedback has read the user id, the last game and the
                 // kept log paths.
                 if (UnInstall && UnInstallAivm)
                     OPNetGlobalSetting.MK?.Clear();
                 // Disposed only after Feedback, because log collection still queries AivmHelper
                 // for paths, versions and display mode.
                 AivmHelper.Instance.Dispose();
                 // 应用本地配置清理
                 if (ClearUserConfig)
                 {
                     UnInstallMsg = "正在清理用户本地配置...";
                     AppHelper.ClearLocalConfig();
                 }
                 UnInstalling = false;
                 // The window is closed before the handle is released, so a waiting confirm
                 // resumes only after this run has finished.
                 WindowManagementHelper.WinClose(custom_uninstall.UI.WindowsResources.MainWin);
                 uninstallHandle.Set();

             });
            CancelCommand = new RelayCommand(() =>
            {
                WindowManagementHelper.WinClose(UI.WindowsResources.MainWin);
            });
            // Reason checkboxes pass their reason string as the command parameter.
            CheckUninstallTypeCommand = new RelayCommand<string>(CheckUninstallType);
            UnCheckUninstallTypeCommand = new RelayCommand<string>(UnCheckUninstallType);
        }

        /// <summary>
        /// Gathers logs into "templogs\" under the current directory and uploads them as a zip,
        /// getting "" back on failure. It then submits the feedback request with that URL. Only
        /// when the response code is 1 does it also post a feedback event with GPU details and the
        /// last-run game.
        /// </summary>
        public async Task Feedback()
        {
            try
            {
                string localLog = Directory.GetCurrentDirectory() + "\\templogs\\";
                await GetLocalLog(localLog);
                string user_file_url = await UploadLog(localLog);
                // A blank or whitespace description is sent as "-".
                string content = string.IsNullOrWhiteSpace(Describe) ? "-" : Describe;

                //提交内部反馈，开发可查看
                var res = await Task.Run(() =>
                {
                    // The empty arguments and the constant 2 are passed as they stand; the contact
                    // preference becomes 1 or 0.
                    var feedback = new NetFeedback(GameFeedBackType.Uninstall, content, UninstallType, ContactWay, "", "", user_file_url, 2, IsHopeUsContact ? 1 : 0, "");

                    // Fire is called inside Task.Run, so the request does not run on the caller's
                    // thread.
                    feedback.Fire();
                    return feedback;
                });
                // The event below is posted only when the request's result code is 1.
                if (res?.OPRes.Code == 1)
                {
                    var coreInfos = new HardwareInfo(false).GetGraphicsCardInfo();
                    string adddescription = "";
                    if (coreInfos != null && coreInfos.Count > 0)
                    {
                        for (int i = 0; i < coreInfos.Count; i++)
                        {
                            // Adapters are joined with "&". For two cards the result is "dacA
                            // descA-verA&dacB descB-verB", with no trailing separator.
                            adddescription += coreInfos[i].AdapterDACType + " " + coreInfos[i].Description + "-" + coreInfos[i].DriverVersion + (i < coreInfos.Count - 1 ? "&" : "");
                        }
                    }
                    // The game name and id stay empty and are passed to the event as "".
                    string nextlaunchAccGameName = "";
                    string nextlaunchAccId = "";
                    string nextLaunchAccName = "";
                    string nextLaunchAccPkg = "";

                    string lastLaunchAccGame = "";
                    // "last_run_game" is read here, before the confirm sequence may clear the
                    // whole store. If MK is null, the ?? false skips the read.
                    if (OPNetGlobalSetting.MK?.TryGetString("last_run_game", out lastLaunchAccGame) ?? false)
                    {
                        var gameInfo = SerializationHelper.ScriptDeserialize<OPGameInfo>(lastLaunchAccGame);
                        // Name and package are used only when the deserialized game has a
                        // non-blank package name.
                        if (gameInfo != null && !string.IsNullOrWhiteSpace(gameInfo.PackageName))
                        {
                            nextLaunchAccName = gameInfo.Name;
                            nextLaunchAccPkg = gameInfo.PackageName;
                        }
                    }

                    // A null Describe is sent as "".
                    await OPLogHelper.PostOpLogWaitAsync(new FeedBackEvent(false, false, BIFeedType.Uninstall.GetDescription(), nextLaunchAccName, nextLaunchAccPkg, adddescription, nextlaunchAccGameName, Describe == null ? "" : Describe, nextlaunchAccId, UninstallType));
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the caller carries on.
                Log.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 选中卸载原因
        /// </summary>
        /// <param name="type"></param>
        private void CheckUninstallType(string type)
        {
            try
            {
                // Appends the reason unless Contains already finds it: "" plus "a" gives "a", then
                // adding "b" gives "a_b".
                if (!UninstallType.Contains(type))
                {
                    UninstallType = UninstallType.IsNullOrWhiteSpace() ? type : UninstallType + '_' + type;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged only; for example, a null UninstallType before the window
                // has loaded ends here.
                Log.Error(e, MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// 取消卸载原因
        /// </summary>
        /// <param name="type"></param>
        private void UnCheckUninstallType(string type)
        {
            try
            {
                // Removes the reason and repairs the separators. Removing "b" from "a_b_c" gives
                // "a__c", then "a_c". Removing "a" gives "_b_c", which Trim turns into "b_c".
                if (UninstallType.Contains(type))
                {
                    UninstallType = UninstallType.Replace(type, "").Replace("__", '_'.ToString()).Trim('_');
                }
            }
            catch (Exception e)
            {
                Log.Error(e, MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// 个人信息(可选上报) 系统版本 平台软件版本 机型 虚拟机版本 硬盘信息 虚拟机-内存 虚拟机-CPU 虚拟机-分辨率 虚拟机启动日志 虚拟机版本日志-VBOX  虚拟机PAD-VBOX 虚拟机版本日志-LOG 虚拟机PAD-LOG boot log 服务列表状态   飚加速器虚拟机平台启动日志啊  飚加速器虚拟机平台安装日志
        /// </summary>
        /// <param name="logPath"></param>
        /// <param name="needapplog"></param>
        /// <param name="needaivmlog"></param>
        /// <param name="extrafiles"></param>
        /// <returns></returns>
        private async Task<string> GetLocalLog(string logPath, bool needapplog = true, bool needaivmlog = true, List<string> extrafiles = null)
        {
            // Callers must pass a path ending in a separator, because file names are appended to
            // it directly. The method returns the same path it was given, whether or not
            // collection succeeded; the first exception ends all remaining steps and is logged.
            var local_log_path = logPath;
            await Task.Run(() =>
            {
                try
                {
                    if (!Directory.Exists(local_log_path))
                    {
                        Directory.CreateDirectory(local_log_path);
                    }
                    if (needaivmlog)
                    {
                        #region 虚拟机日志

                        // Each log source prefers the live path from AivmHelper and falls back to
                        // the path kept in the store. When the folder exists, its path is written
                        // back to the store, so a later run can still find the logs after the VM
                        // is gone.
                        var vpath = AivmHelper.Instance?.GetCurrentVMLogPath();
                        if (string.IsNullOrWhiteSpace(vpath))
                        {
                            vpath = OPNetGlobalSetting.MK.GetStringOrDefault(LocalSettingEnum.KeepLogVMLogPath.GetDescription(), "");
                        }
                        if (Directory.Exists(vpath))
                        {
                            OPNetGlobalSetting.MK.Set(LocalSettingEnum.KeepLogVMLogPath.GetDescription(), vpath);
                            // The wildcard also matches rotated files such as "AivmVboxSVC.log.1";
                            // a failed copy is logged and the loop continues.
                            var efiles = Directory.GetFiles(vpath, "AivmVboxSVC.log*");
                            foreach (var efile in efiles)
                            {
                                var localFile = local_log_path + Path.GetFileName(efile);
                                if (DirectoryHelper.FileCopy(efile, localFile, out var copyMsgEvboxLog))
                                {
                                    Log.Information("current user vbox log " + efile + " copy to " + localFile);
                                }
                                else
                                {
                                    Log.Information($"current user vbox log {efile} copy to {localFile} failed->{copyMsgEvboxLog}");
                                }
                            }
                        }
                        // The boot log folder follows the same live-then-stored lookup, using
                        // KeepLogBootLogPath.
                        var baseUserProfilePath = AivmHelper.Instance?.GetBootLogPath();
                        if (string.IsNullOrWhiteSpace(baseUserProfilePath))
                        {
                            baseUserProfilePath = OPNetGlobalSetting.MK.GetStringOrDefault(LocalSettingEnum.KeepLogBootLogPath.GetDescription(), "");
                        }
                        if (Directory.Exists(baseUserProfilePath))
                        {
                            OPNetGlobalSetting.MK.Set(LocalSettingEnum.KeepLogBootLogPath.GetDescription(), baseUserProfilePath);
                            var efiles = Directory.GetFiles(baseUserProfilePath, "boot.log*");
                            foreach (var efile in efiles)
                            {
                                var localFile = local_log_path + Path.GetFileName(efile);
                                if (DirectoryHelper.FileCopy(efile, localFile, out var copyMsgBootLog))
                                {
                                    Log.Information("boot log " + efile + " copy to " + localFile);
                                }
                                else
                                {
                                    Log.Information($"boot log {efile} copy to {localFile} failed->{copyMsgBootLog}");
                                }
                            }
                        }
                        // The VBOX key is consulted only when no boot path was found, so a
                        // non-blank boot path is reused as the base for "logs". It is then stored
                        // under KeepLogVMVBOXLogPath at the next step.
                        if (string.IsNullOrWhiteSpace(baseUserProfilePath))
                        {
                            baseUserProfilePath = OPNetGlobalSetting.MK.GetStringOrDefault(LocalSettingEnum.KeepLogVMVBOXLogPath.GetDescription(), "");
                        }
                        var vboxLogsPath = baseUserProfilePath + "\\logs\\";
                        if (Directory.Exists(vboxLogsPath))
                        {
                            OPNetGlobalSetting.MK.Set(LocalSettingEnum.KeepLogVMVBOXLogPath.GetDescription(), baseUserProfilePath);
                            // Files are searched recursively but copied flat into one folder. When
                            // a name repeats, the copy gets a tick prefix, so a second "VBox.log"
                            // becomes "<ticks>-VBox.log".
                            var vboxfiles = Directory.GetFiles(vboxLogsPath, "*.*", SearchOption.AllDirectories);
                            var personalvbox = local_log_path + "\\logs\\";
                            if (!Directory.Exists(personalvbox))
                            {
                                Directory.CreateDirectory(personalvbox);
                            }
                            foreach (var vboxfile in vboxfiles)
                            {
                                var localFile = personalvbox + Path.GetFileName(vboxfile);
                                if (File.Exists(localFile))
                                {
                                    localFile = $"{Path.GetDirectoryName(localFile)}\\{DateTime.Now.Ticks}-{Path.GetFileName(localFile)}";
                                }
                                if (DirectoryHelper.FileCopy(vboxfile, localFile, out var copyMsgVBOXLog))
                                {
                                    Log.Information("log " + vboxfile + " copy to " + localFile);
                                }
                                else
                                {
                                    Log.Information($"log {vboxfile} copy to {localFile} failed->{copyMsgVBOXLog}");
                                }
                            }
                        }
                        // Uses the same live lookup as the first block; only the fallback key
                        // differs. All top-level files in the folder are copied.
                        var padLogPath = AivmHelper.Instance?.GetCurrentVMLogPath();
                        if (string.IsNullOrWhiteSpace(padLogPath))
                        {
                            padLogPath = OPNetGlobalSetting.MK.GetStringOrDefault(LocalSettingEnum.KeepLogVMVBOXLogPADPath.GetDescription(), "");
                        }
                        if (Directory.Exists(padLogPath))
                        {
                            OPNetGlobalSetting.MK.Set(LocalSettingEnum.KeepLogVMVBOXLogPADPath.GetDescription(), padLogPath);
                            var efiles = Directory.GetFiles(padLogPath, "*.*");
                            foreach (var efile in efiles)
                            {
                                var localFile = local_log_path + Path.GetFileName(efile);
                                if (DirectoryHelper.FileCopy(efile, localFile, out var copyMsgPADLog))
                                {
                                    Log.Information("current vboxs log " + efile + " copy to " + localFile);
                                }
                                else
                                {
                                    Log.Information($"current vboxs log {efile} copy to {localFile} failed->{copyMsgPADLog}");
                                }
                            }
                        }
                        #endregion
                    }
                    // Builds a plain-text hardware report, one field or device per line, and
                    // writes it to hardwareinfo.log.
                    StringBuilder sb = new StringBuilder();
                    var hardwareInfo = new HardwareInfo(false);
                    sb.AppendLine($"软件版本:{AppHelper.GetVersion()}");
                    sb.AppendLine($"系统版本:{OSHelper.GetWindowsEdition()} {OSHelper.GetOSVersionAndCaption()}");
                    sb.AppendLine($"主板型号:{hardwareInfo.GetMotherboardModel()}");
                    sb.AppendLine($"CPU型号:{hardwareInfo.GetProcessorName()}");
                    sb.AppendLine($"显卡型号:");
                    hardwareInfo.GetGraphicsCardInfo().ForEach(g =>
                    {
                        sb.AppendLine($"name:{g.Description} size:{g.QWMemorySize} dacType:{g.AdapterDACType} driverVer:{g.DriverVersion} driverVerTime:{g.DriverDateTime}");
                    });
                    sb.AppendLine($"内存型号:");
                    hardwareInfo.GetMemoryModules().ForEach(m =>
                    {
                        sb.AppendLine(m);
                    });
                    sb.AppendLine($"内存使用:{hardwareInfo.GetAvailableMemory()}/{hardwareInfo.GetTotalMemory()}");
                    sb.AppendLine($"网卡:");
                    hardwareInfo.GetNetworkAdapters().ForEach(n =>
                    {
                        sb.AppendLine(n.ToString());
                    });
                    sb.AppendLine($"声卡:");
                    sb.AppendLine($"操作系统类型");
                    sb.AppendLine(OSHelper.GetPCSystemType().GetDescription());
                    sb.AppendLine($"是否存在电池");
                    sb.AppendLine(OSHelper.ExistBattery() ? "存在" : "不存在");
                    hardwareInfo.GetSoundDevices().ForEach(n =>
                    {
                        sb.AppendLine(n.ToString());
                    });

                    // VM details are written only when AivmHelper reports it initialized;
                    // otherwise a single notice line is written instead.
                    if (AivmHelper.Instance.Initialize)
                    {
                        AivmHelper.Instance.GetCurrentVMPath(out var vmPath);
                        sb.AppendLine($"虚拟机目录:{vmPath}");
                        sb.AppendLine($"虚拟机驱动版本:{AivmHelper.Instance.GetVirtualVersion()}.{AivmHelper.Instance.GetVirtualReVersion()}");
                        sb.AppendLine($"虚拟机Rom版本:{AivmHelper.Instance.GetVMRomVersion()}");
                        sb.AppendLine($"虚拟机当前分配内存:{AivmHelper.Instance.GetMemorySize()}");
                        sb.AppendLine($"虚拟机当前分配CPU核数:{AivmHelper.Instance.GetCPUCount()}");
                        AivmHelper.Instance.GetGuestDisplayMode(out var vmcx, out var vmcy, out var vmdpix);
                        sb.AppendLine($"虚拟机分辨率:{vmcx}x{vmcy} {vmdpix}dpi");
                        if (!string.IsNullOrWhiteSpace(vmPath))
                        {
                            // The disk report is for the drive that holds the VM directory, taken
                            // from the root of its path.
                            var guestDrive = new DriveInfo(Path.GetPathRoot(vmPath));
                            hardwareInfo.GetHardDiskInfo(guestDrive.Name);
                            sb.AppendLine($"虚拟机所在硬盘信息:{hardwareInfo.GetHardDiskInfo(guestDrive.Name)}");
                        }
                    }
                    else
                    {
                        sb.AppendLine("虚拟机未初始化成功无法获取详细信息.");
                    }

                    // The hardware helper is disposed after its last query and before the report
                    // is written.
                    hardwareInfo.Dispose();
                    File.WriteAllText(local_log_path + "hardwareinfo.log", sb.ToString());
                    var servicesLogFile = local_log_path + "localservices.log";
                    sb = new StringBuilder();
                    // Lists every installed service with its status, start type and service type
                    // in localservices.log.
                    foreach (ServiceController service in ServiceController.GetServices())
                    {
                        sb.AppendLine($"{service.ServiceName} status->{service.Status} start type->{service.StartType}  service type->{service.ServiceType}");
                    }
                    File.WriteAllText(servicesLogFile, sb.ToString());


                    if (needapplog)
                    {
                        // Application here is the Windows Forms alias, so StartupPath is the
                        // executable's folder. Copy results for these files are ignored.
                        var appLogDir = Application.StartupPath + "\\logs\\";
                        if (Directory.Exists(appLogDir))
                        {
                            var appLogFiles = Directory.GetFiles(appLogDir, "*.*");
                            foreach (var appLogFile in appLogFiles)
                            {
                                var localFile = local_log_path + Path.GetFileName(appLogFile);
                                DirectoryHelper.FileCopy(appLogFile, localFile, out var copyMsgAppLog);
                            }
                        }
                    }

                    if (extrafiles?.Count > 0)
                    {
                        foreach (var file in extrafiles)
                        {
                            // File.Copy is called without overwrite, so an existing target throws
                            // and the catch ends collection; Feedback passes no extra files.
                            File.Copy(file, local_log_path + Path.GetFileName(file));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, MethodBase.GetCurrentMethod().Name);
                }
            });
            return logPath;
        }

        private async Task<string> UploadLog(string local_log_path, string log_path = "oppc/log/")
        {
            // Stays "" unless the token request and the upload both succeed.
            string user_file_url = "";
            await Task.Run(async () =>
            {
                try
                {
                    string userId = "";
                    // The user id is read from the store before the confirm sequence may clear it;
                    // a missing id becomes "".
                    OPNetGlobalSetting.MK?.TryGetString("op_user_user_id", out userId);
                    if (userId == null)
                    {
                        userId = "";
                    }
                    // The name is the user id, a dash, a 14-digit local timestamp and ".zip". With
                    // no user id, it starts with the dash.
                    string zip_name = userId + "-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";

                    // CreateZip receives the bare zip_name, so the zip is written relative to the
                    // current directory, which is where src_file points.
                    var src_file = Directory.GetCurrentDirectory() + "\\" + zip_name;
                    NetGetQiNiuToken tokenRequest = new NetGetQiNiuToken();
                    tokenRequest?.Fire();
                    // Zipping and uploading happen only when the token request returns code 1;
                    // otherwise no zip is made.
                    if (tokenRequest.OPRes?.Code == 1)
                    {
                        FastZip fastZip = new FastZip
                        {
                            CreateEmptyDirectories = true
                        };
                        // Zips the log folder recursively with an empty file filter.
                        fastZip.CreateZip(zip_name, local_log_path, true, "");

                        FormUploader uploader = new FormUploader(new Config()
                        {
                            Zone = Qiniu.Storage.Zone.ZoneCnEast,//华东
                            UseHttps = true,//https
                            UseCdnDomains = true,//cdn 加速
                            ChunkSize = ChunkUnit.U512K//碎片上传
                        });

                        // The whole zip is read into memory and uploaded from a MemoryStream.
                        FileStream f = new FileStream(src_file, FileMode.Open, FileAccess.Read, FileShare.Read);
                        byte[] arrByte = new byte[f.Length];
                        f.Read(arrByte, 0, arrByte.Length);
                        f.Close();
                        Stream fs = new MemoryStream(arrByte);


                        //流数据上传，token为前边获取的上传token
                        HttpResult hr = await uploader.UploadStream(fs, log_path + zip_name, tokenRequest.QiNiuToken.Token, null);
                        if (hr.Code == 200)
                        {
                            // The URL is the token's domain followed by the key returned in the
                            // response body.
                            var key = JToken.Parse(hr.Text).GetJSONValue<string>("key");
                            user_file_url = tokenRequest.QiNiuToken.Domain + key;
                        }

                    }
                    // The temp log folder is deleted whether or not the upload succeeded.
                    DirectoryHelper.DeleteFolder(local_log_path, false);
                    Log.Logger.Information(user_file_url);
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so the caller receives the URL built so
                    // far, normally "".
                    Log.Logger.Error(ex.Message, MethodBase.GetCurrentMethod().Name);
                }
            });
            return user_file_url;
        }
    }
}
