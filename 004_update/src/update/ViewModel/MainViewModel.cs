/*
 * Runs an update in one of two ways: a patch update, with a fallback to downloading and running a
 * full installer when the patch merge fails or throws. Both ways download next to the updater
 * executable through DownloadManager and check MD5 when a checksum is given. They then call
 * KillMainProcess repeatedly until no process named "op" is running from the install directory,
 * and only then touch files. CurrentUpdater must be set before PatchUpdater runs, and
 * InstallerURL, InstallPath and AppName before Updater runs. Progress and tip text reach the UI
 * thread through UpdateProgress. The success paths and the handled failure paths end in
 * CloseUpdate, which closes the window and schedules deletion of the updater's own executable.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using OppcFileUpdate;
using update.Tools;
using updater;
using updater.Model;
using updater.Model.Message;
using WebClientResumeDownload;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Input;

namespace update.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        #region 属性
        /// <summary>
        /// 安装包下载地址
        /// </summary>
        private string _InstallerURL;
        /// <summary>
        /// Every property here uses MvvmLight Set, which stores the value and raises
        /// PropertyChanged only when it differs from the current value, so bound views refresh only
        /// on real changes.
        /// </summary>
        public string InstallerURL
        {
            get { return _InstallerURL; }
            set { Set(() => InstallerURL, ref _InstallerURL, value); }
        }
        /// <summary>
        /// 包md5
        /// </summary>
        private string _InstallerCheckSum;
        public string InstallerCheckSum
        {
            get { return _InstallerCheckSum; }
            set { Set(() => InstallerCheckSum, ref _InstallerCheckSum, value); }
        }

        /// <summary>
        /// 安装路径
        /// </summary>
        private string _InstallPath;
        public string InstallPath
        {
            get { return _InstallPath; }
            set { Set(() => InstallPath, ref _InstallPath, value); }
        }

        /// <summary>
        /// 主exe
        /// </summary>
        private string _AppName;
        public string AppName
        {
            get { return _AppName; }
            set { Set(() => AppName, ref _AppName, value); }
        }
        /// <summary>
        /// 要杀掉的进程
        /// </summary>
        private string _ExeLockName;
        public string ExeLockName
        {
            get { return _ExeLockName; }
            set { Set(() => ExeLockName, ref _ExeLockName, value); }
        }

        private string _ProductName = "DradeVo电脑版";
        public string ProductName
        {
            get { return _ProductName; }
            set { Set(() => ProductName, ref _ProductName, value); }
        }
        /// <summary>
        /// 升级内容
        /// </summary>
        private ObservableCollection<string> imageUrlItems;
        public ObservableCollection<string> ImageUrlItems
        {
            get { return imageUrlItems; }
            set { Set(() => ImageUrlItems, ref imageUrlItems, value); }
        }

        /// <summary>
        /// update失败时后删除图片文件
        /// </summary>
        private bool _IsUnloadDelImageFile;
        public bool IsUnloadDelImageFile
        {
            get { return _IsUnloadDelImageFile; }
            set { Set(() => IsUnloadDelImageFile, ref _IsUnloadDelImageFile, value); }
        }

        /// <summary>
        /// 更新信息
        /// </summary>
        private ObservableCollection<string> _UpdateMessages= new ObservableCollection<string>() ;

        public ObservableCollection<string> UpdateMessages
        {
            get { return _UpdateMessages; }
            set { Set(() => UpdateMessages, ref _UpdateMessages, value); }
        }


        /// <summary>
        /// Holds 0 to 100 across the whole run: downloads map onto 0 to 50, the check stages use 50
        /// to 55, InstallTimer_Elapsed counts up to 95, and completion sets 100.
        /// </summary>
        private int _ProgressValue;

        public int ProgressValue
        {
            get { return _ProgressValue; }
            set { Set(() => ProgressValue, ref _ProgressValue, value); }
        }

        private string _UpdaterTip;
        public string UpdaterTip
        {
            get { return _UpdaterTip; }
            set { Set(() => UpdaterTip, ref _UpdaterTip, value); }
        }
        private string _Title;
        public string Title
        {
            get { return _Title; }
            set { Set(() => Title, ref _Title, value); }
        }

         /// <summary>
         /// Its Waiter event gates UpdateWaiter; UpdateWaiterSet or WebClientDownloadCompleted must
         /// set it, or the waiting thread stays blocked.
         /// </summary>
         WaitWrapper Waiter = new WaitWrapper();
         public string UID { get; set; }

         /// <summary>
         /// Full path of the downloaded installer, set by Updater and later run as the install
         /// process.
         /// </summary>
         string StorePath;

         /// <summary>
         /// Created fresh on each Updater run to move the progress bar while the installer process
         /// runs; Updater waits for it to disable itself.
         /// </summary>
         System.Timers.Timer InstallTimer;

         public string Version { get; set; }

         /// <summary>
         /// Used by RollBack and by Updater's final cleanup; copystatus decides whether RollBack
         /// copies this directory back over InstallPath.
         /// </summary>
         string installTempPath;
         bool copystatus = false;

         public string TempUpdatePath { get; set; }

         /// <summary>
         /// Static so every log call shares one file; it is set in the constructor, so any log
         /// written before an instance exists has no path.
         /// </summary>
         public static string LocalLogPath;
         /// <summary>
         /// Its InstallPath and TempUpdatePath hold Base64 text that is decoded as UTF-8 before
         /// each path comparison; WaitTime is a millisecond wait and KillPorcess lists extra
         /// process names.
         /// </summary>
         public UpdaterModel CurrentUpdater { get; set; }

        #endregion

        #region 命令
        public ICommand DownloadDradeVoCommand { get; set; }
        #endregion

        /// <summary>
        /// Sets the log file to update.log inside the config path, and takes the window title from
        /// the ProductName in the running assembly's file version info.
        /// </summary>
        public MainViewModel()
        {
            IsUnloadDelImageFile = true;
            LocalLogPath = ConfigHelper.GetConfigPath(true) + "\\update.log";
            FileVersionInfo verinfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            Title = verinfo.ProductName;
            DownloadDradeVoCommand = new RelayCommand<object>(DownloadDradeVo);
        }

        /// <summary>
        /// Hands the command parameter to explorer.exe as its argument; a null parameter starts
        /// explorer with no target, and a launch exception is reported rather than thrown.
        /// </summary>
        private void DownloadDradeVo(object url)
        {
            try
            {
                Process.Start("explorer.exe",url?.ToString());
            }
            catch (Exception e)
            {
                ErrorHelper.ErrorPutting(e, "downloadDradeVo");
            }
        }

        /// <summary>
        /// 检测主程序是否已退出
        /// </summary>
        private bool CheckMainRun()
        {
            // Returns true only when no process named "op" whose executable directory equals the
            // decoded install path is still alive; processes with that name running from other
            // folders are logged and ignored.
            try
            {
                // Where is lazy, so each Count() below runs this predicate again, and the log
                // lines inside it are written once per Count.
                var ps = Process.GetProcessesByName("op")?.Where((op)=> 
                                {
                                    var dir = System.IO.Path.GetDirectoryName(op.MainModule.FileName);
                                    var instPath = Encoding.UTF8.GetString(Convert.FromBase64String(CurrentUpdater.InstallPath));
                                    if (System.IO.Path.GetFullPath(dir) == System.IO.Path.GetFullPath(instPath) && !op.HasExited)
                                    {
                                        LogHelper.WriteLog($"app run path{System.IO.Path.GetFullPath(dir)}" +
                                            $"  install path->{System.IO.Path.GetFullPath(instPath)} {op.HasExited}", LocalLogPath, LogLevel.Warn);
                                        return true;
                                    }
                                    else
                                    {
                                        if (System.IO.Path.GetFullPath(dir) != System.IO.Path.GetFullPath(instPath))
                                        {
                                            LogHelper.WriteLog($"find same app name run path {System.IO.Path.GetFullPath(dir)}" +
                                                $"  install path->{System.IO.Path.GetFullPath(instPath)} {op.HasExited}", LocalLogPath, LogLevel.Info);
                                        }
                                        return false;
                                    }
                                });
                LogHelper.WriteLog($"current app run count {ps?.Count()}", LocalLogPath, LogLevel.Info);
                return ps?.Count() <= 0;
            }
            catch (Exception e)
            {
                update.Tools.ErrorHelper.ErrorPutting(e, "checkMainRun");
            }
            // Any exception, such as being denied access to a process's MainModule, returns false,
            // which callers treat as "still running", so their retry loops keep trying.
            return false;
        }


        /// <summary>
        /// Waits for, then kills, processes running from the install directory, and returns
        /// CheckMainRun's verdict afterwards so callers can retry until it turns true.
        /// </summary>
        private bool KillMainProcess()
        {
            // This branch runs only with a positive WaitTime; each matching "op" process gets up
            // to WaitTime milliseconds to exit and is then killed, and per-process failures are
            // swallowed so the others are still handled.
            if (CurrentUpdater.WaitTime > 0 && !CheckMainRun())
            {
                Process[] ps = Process.GetProcessesByName("op");
                ps?.ToList()?.Where(x => !x.HasExited)?.ToList()?.ForEach((op) =>
                {
                    try
                    {
                        var instPath = Encoding.UTF8.GetString(Convert.FromBase64String(CurrentUpdater.InstallPath));
                        var tempPath = Encoding.UTF8.GetString(Convert.FromBase64String(CurrentUpdater.TempUpdatePath));
                        var dir = System.IO.Path.GetDirectoryName(op.MainModule.FileName);
                        if (System.IO.Path.GetFullPath(dir) == System.IO.Path.GetFullPath(instPath) && !op.HasExited)
                        {
                            LogHelper.WriteLog($"found insntall path exe is run path ->{dir} first waitforexit has_exited-> " +
                                $"{op.HasExited}", LocalLogPath, LogLevel.Info);
                            op.WaitForExit(CurrentUpdater.WaitTime);
                            op.Kill();
                        }
                    }
                    catch
                    {
                    }
                });
            }

            // The same wait-then-kill rule applies to each name in KillPorcess, limited again to
            // executables whose directory is the install path, so same-named programs elsewhere
            // survive.
            if (CurrentUpdater.KillPorcess?.Any() == true)
            {
                LogHelper.WriteLog("kill process check " + string.Join(",", CurrentUpdater.KillPorcess), LocalLogPath, LogLevel.Info);
                CurrentUpdater.KillPorcess.ForEach(p =>
                {
                    var ps = Process.GetProcessesByName(p);
                    ps?.ToList()?.Where(x => !x.HasExited)?.ToList()?.ForEach((process) =>
                    {
                        try
                        {
                            var instPath = Encoding.UTF8.GetString(Convert.FromBase64String(CurrentUpdater.InstallPath));
                            var tempPath = Encoding.UTF8.GetString(Convert.FromBase64String(CurrentUpdater.TempUpdatePath));
                            var dir = System.IO.Path.GetDirectoryName(process.MainModule.FileName);
                            if (System.IO.Path.GetFullPath(dir) == System.IO.Path.GetFullPath(instPath) && !process.HasExited)
                            {
                                LogHelper.WriteLog($"found other process {process.MainModule.FileName} is run path ->{dir} first waitforexit has_exited-> " +
                                    $"{process.HasExited}", LocalLogPath, LogLevel.Info);
                                process.WaitForExit(CurrentUpdater.WaitTime);
                                process.Kill();
                            }
                        }
                        catch
                        {
                        }
                    });

                });
            }
            return CheckMainRun();
        }

        /// <summary>
        /// 补丁更新
        /// </summary>
        /// <returns></returns>
        public void PatchUpdater()
        {
            // Downloads the patch, checks it, frees the install folder, and merges it with
            // OppcUpdateService. Declined retries and a locked folder end the run. A merge failure
            // or an exception restores the packed files and falls through to Updater.
            LogHelper.PostBILog(new BIUpdateInfo("增量更新", "开始更新", ""), InstallPath);
            OppcUpdateService versionTool = new OppcUpdateService();
            versionTool.ReversePackEventArgsEventHandler += (object o, OppcFileUpdate.ReversePackEventArgs s) =>
            {
                LogHelper.WriteLog("patch update failed reverse->" + s.Message, LocalLogPath, LogLevel.Warn);
            };
            try
            {
                UpdateProgress(0, "下载增量更新包");
                // The patch is stored beside the updater executable, whose folder comes from the
                // assembly CodeBase converted to a local path.
                string exeCurrentPath = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                var uri = new Uri(CurrentUpdater.GetRealPatchUrl());
                // The file name is the last URI segment: a path ending in /files/p.bin gives
                // p.bin, and a bare host has a single "/" segment and gets "update_patch".
                var fileName = uri.Segments.Length > 1 ? uri.Segments[uri.Segments.Length - 1] : "update_patch";
                var storePath = Path.Combine(exeCurrentPath, fileName);

                DownloadManager downloadManager = new DownloadManager();
                downloadManager.ProgressChanged += (s, e) =>
                {
                    // Download percentages map onto half the bar with integer math: 99 gives 4950
                    // / 100 = 49.
                    this.UpdateProgress(e.ProgressPercentage * 50 / 100, "");
                };
                downloadManager.DownloadCompleted += (s, de) =>
                {
                    if (de.Error != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        Exception ex = de.Error;
                        while (ex != null)
                        {
                            sb.Append(ex.Message + " ");
                            ex = ex.InnerException;
                        }
                        sb.AppendLine();
                        LogHelper.WriteLog($"update download patch err->{sb}", LocalLogPath, LogLevel.Error);
                    }
                };
                //下载
                LogHelper.WriteLog($"start download patch file->{uri} save path->{storePath}", LocalLogPath, LogLevel.Warn);
                // When the user answers Yes, the whole method restarts recursively and this call
                // returns at once, so nothing below runs twice.
                if (!downloadManager.DownloadFile(CurrentUpdater.GetRealPatchUrl(), storePath, false))
                {
                    if (MessageBox.Show("下载发生异常是否重试?", "升级错误",  MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        PatchUpdater();
                        return;
                    }
                    LogHelper.PostBILog(new BIUpdateInfo("增量更新", "更新失败", "下载失败"), InstallPath);
                    CloseUpdate(true, false);
                    return;
                }
                ///md5
                var md5 = LabMD5.GenerateFileMD5(storePath, out string md5ErrorMsg);
                if (!string.IsNullOrWhiteSpace(md5ErrorMsg))
                {
                    LogHelper.WriteLog("get patch file md5 err->" + md5ErrorMsg, LocalLogPath, LogLevel.Warn);
                }
                // A mismatch counts only when both the computed hash and PatchMd5 are non-empty;
                // if either is missing, the file is accepted unchecked.
                if (!string.IsNullOrWhiteSpace(md5) && !string.IsNullOrWhiteSpace(CurrentUpdater.PatchMd5) && md5 != CurrentUpdater.PatchMd5)
                {
                    if (MessageBox.Show("升级文件md5校验失败是否重试?", "升级错误", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        if (!DirectoryHelper.FileDel(storePath, out string errmsg))
                        {
                            LogHelper.WriteLog("del patch file failed err->" + errmsg, LocalLogPath, LogLevel.Warn);
                        }
                        PatchUpdater();
                        return;
                    }
                    LogHelper.PostBILog(new BIUpdateInfo("增量更新", "更新失败", "md5校验失败"), InstallPath);
                    CloseUpdate(true, false);
                    return;
                }

                //结束主程序
                UpdateProgress(52, "检测文件占用中...");
                // Allows at most five checks one second apart; if the third call succeeds, times
                // is 2 and the run goes on, while five failures leave times at 5.
                int times = 0; int totaltimes = 5;
                while (times < totaltimes && !KillMainProcess())
                {
                    Thread.Sleep(1000);
                    times++;
                    LogHelper.WriteLog($"kill main process failed retry->{times}", LocalLogPath, LogLevel.Warn);
                }

                // After five failed checks the temp directory is still deleted (del_temp_file is
                // true), unlike the download and MD5 failures above.
                if (times >= totaltimes)
                {
                    MessageBox.Show("主进程 op.exe 被占用无法退出 升级失败!", "升级错误");
                    CloseUpdate(true, true);
                    LogHelper.PostBILog(new BIUpdateInfo("增量更新", "更新失败", "文件被占用"), InstallPath);
                    return;
                }

                UpdateProgress(55, "文件合并中...");
                versionTool.UpdateCompletedStatus += OppcUpdateService_UpdateCompletedStatus;
                // The merge target is the plain InstallPath property, not the Base64 path held in
                // CurrentUpdater.
                if (versionTool.UpdateNewVersion(storePath, InstallPath))
                {
                    LogHelper.PostBILog(new BIUpdateInfo("增量更新", "更新成功", ""), InstallPath);
                    UpdateComplete();
                    return;
                }
                else
                {
                    LogHelper.WriteLog($"patch update failed", LocalLogPath, LogLevel.Warn);
                    LogHelper.PostBILog(new BIUpdateInfo("增量更新", "更新失败", "增量更新sdk返回不成功"), InstallPath);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("patch update failed->" + e.Message, LocalLogPath, LogLevel.Warn);
                LogHelper.PostBILog(new BIUpdateInfo("增量更新", "更新失败", e.Message), InstallPath);
            }

            //还原文件
            try
            {
                // Reached only after a merge failure or a caught exception; restore errors are
                // logged so that the full update below still runs.
                versionTool.ReversePackFiles();
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("patch update reverse failed->" + e.Message, LocalLogPath, LogLevel.Warn);
            }

            // Flushes pending log writes before the full installer flow starts and rewrites files.
            LogHelper.WaitLogWriteEnd();

            LogHelper.WriteLog($"patch update failed start full update", LocalLogPath, LogLevel.Info);
            //失败走走全量
            Updater();
        }

        /// <summary>
        /// Estimates how far into the current file an overall percentage is: with 10 files, 3 done
        /// and overall 35, 35*10/100 - 3 = 0.5, so 50; results are clamped to 0–100.
        /// </summary>
        public static double CalculateCurrentFileProgress(int processedFiles, int totalFiles, int overallProgress)
        {
            double currentFileProgress = (overallProgress * totalFiles) / 100.0 - processedFiles;
            currentFileProgress = Math.Max(0, Math.Min(1, currentFileProgress));  // 转为 0-1 范围内的比例
            return currentFileProgress * 100;  // 转为百分比
        }

        /// <summary>
        /// Only messages with text are logged, with the merge's current and total sizes.
        /// </summary>
        private void OppcUpdateService_UpdateCompletedStatus(object sender, DownloadResponseEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.Message))
            {
                LogHelper.WriteLog($"patch update ->{e.Message}  current process {e?.CurrentProcessSize}" +
                        $"  total process {e?.TotalProcessSize}", LocalLogPath, LogLevel.Info);
            }
        }

        /// <summary>
        /// 安装新包
        /// </summary>
        /// <returns></returns>
        public void Updater()
        {
             // Full update: it downloads the installer, verifies it, frees and clears the install
             // folder, runs the installer silently and waits, then starts the app. Declined
             // retries, failed checks and a nonzero exit code end the run through CloseUpdate.
             UpdateProgress(0, "下载更新包");
            //可执行文件
            string exeCurrentPath = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            exeCurrentPath = new Uri(exeCurrentPath).LocalPath;
            exeCurrentPath = System.IO.Path.GetDirectoryName(exeCurrentPath);
           
            var uri = new Uri(InstallerURL);
            // The file name comes from the last URI segment, or "installer.exe" when the URL has
            // no path.
            var fileName = uri.Segments.Length > 1 ? uri.Segments[uri.Segments.Length - 1] : "installer.exe";
            StorePath = Path.Combine(exeCurrentPath, fileName);
            //临时下载文件
            string tempFilePath = StorePath + ".temp";

            DownloadManager downloadManager = new DownloadManager();
            downloadManager.ProgressChanged += (s, e) =>
            {
                this.UpdateProgress(e.ProgressPercentage * 50 / 100, "");
            };
            downloadManager.DownloadCompleted += (s, de) =>
            {
                if (de.Error != null)
                {
                    StringBuilder sb = new StringBuilder();
                    Exception ex = de.Error;
                    while (ex != null)
                    {
                        sb.Append(ex.Message + " ");
                        ex = ex.InnerException;
                    }
                    sb.AppendLine();
                    LogHelper.WriteLog($"update download err->{sb}", LocalLogPath, LogLevel.Error);
                }
            };
            //下载
            if (!downloadManager.DownloadFile(InstallerURL, tempFilePath, false))
            {
                if (MessageBox.Show("下载发生异常是否重试?", "升级错误", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Updater();
                    return;
                }
                LogHelper.PostBILog(new BIUpdateInfo("全量更新", "更新失败", "下载失败"), InstallPath);
                CloseUpdate(true, false);

                return;
            }
            // The download goes to StorePath plus ".temp", so a file already at StorePath is left
            // from an earlier run and must be removed before the move below; if the delete fails,
            // the run stops.
            if (File.Exists(StorePath))
            {
                if (!update.Tools.DirectoryHelper.FileDel(StorePath, out string errmsg))
                {
                    LogHelper.WriteLog(StorePath + $" exists del err->" + errmsg, LocalLogPath, LogLevel.Warn);
                    MessageBox.Show(StorePath + $" 删除失败", "升级错误");
                    CloseUpdate(true, true);
                    return;
                }
            }

            //检查md5
            UpdateProgress(50, "校验MD5中...");
            // The check is skipped when no checksum is supplied; if hashing fails and returns
            // empty, the error is logged and the unverified file is still installed.
            if (!string.IsNullOrWhiteSpace(InstallerCheckSum))
            {
                var md5 = LabMD5.GenerateFileMD5(tempFilePath, out string md5ErrorMsg);
                if (!string.IsNullOrWhiteSpace(md5))
                {
                    LogHelper.WriteLog("o md5 ->" + InstallerCheckSum + " md5->" + md5, LocalLogPath, LogLevel.Info);
                    if (InstallerCheckSum != md5)
                    {
                        if (MessageBox.Show("md5校验失败是否重新下载?", "升级错误", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            update.Tools.DirectoryHelper.FileDel(tempFilePath, out string errmsg);
                            LogHelper.WriteLog("md5 failed " + tempFilePath + " del failed err->" + errmsg, LocalLogPath, LogLevel.Warn);
                            Updater();
                            return;
                        }
                        LogHelper.PostBILog(new BIUpdateInfo("全量更新", "更新失败", "md5校验失败"), InstallPath);
                        CloseUpdate(true, true);
                        return;
                    }
                }
                else
                {
                     LogHelper.WriteLog("get file md5 err->" + md5ErrorMsg, LocalLogPath, LogLevel.Warn);

                }
            }
            // Renaming only after verification keeps StorePath limited to files that passed the
            // check, or that had no checksum to check.
            File.Move(tempFilePath, StorePath);
            Thread.Sleep(3000);

            //结束主程序
            UpdateProgress(52,"检测文件占用中...");
            // Uses the same five one-second retries as the patch path; the installer cannot
            // replace files while the app still runs from the folder.
            int times = 0; int totaltimes = 5;
            while (times < totaltimes && !KillMainProcess())
            {
                Thread.Sleep(1000);
                times++;
                LogHelper.WriteLog($"kill main process failed retry->{times}", LocalLogPath, LogLevel.Warn);
            }

            if (times >= totaltimes)
            {
                MessageBox.Show("主进程 op.exe 被占用无法退出 升级失败!", "升级错误");
                LogHelper.PostBILog(new BIUpdateInfo("全量更新", "更新失败", "文件占用"), InstallPath);
                CloseUpdate(true, true);
                return;
            }
            //安装下载的安装包
            UpdateProgress(54, "清理旧的安装文件");
            List<string> errors = new List<string>();
            var deldirs = new List<string>();
            // Clears the old install folder first, passing a list that names "logs"; failures are
            // only logged, and installation goes on.
            if (!update.Tools.DirectoryHelper.DeleteFolder(InstallPath, ref errors, ref deldirs, false, new List<string> { "logs" }))
            {
                errors?.ForEach(err => { LogHelper.WriteLog("del->" + InstallPath + " err->" + err, LocalLogPath, LogLevel.Warn); });
            }
            else
            {
                deldirs?.ForEach(log => { LogHelper.WriteLog("del->" + log, LocalLogPath, LogLevel.Info); });
            }
            UpdateProgress(55, "安装中...");
            // Ticks every 100 ms and adds 1 to the progress, so from 55 it reaches 95 and stops
            // after about 40 ticks, roughly four seconds.
            InstallTimer = new System.Timers.Timer(100);
            InstallTimer.Elapsed += InstallTimer_Elapsed;
            InstallTimer.AutoReset = true;
            InstallTimer.Enabled = true;
            // The install path is appended unquoted after /D=.
            var arg = "/update /S /D=" + InstallPath;
            LogHelper.WriteLog("update arg->" + arg + " fileName->" + StorePath, LocalLogPath, LogLevel.Info);
            var pcs = new Process();
            pcs.StartInfo.UseShellExecute = false;
            pcs.StartInfo.CreateNoWindow = true;
            pcs.StartInfo.FileName = StorePath;
            pcs.StartInfo.Arguments = arg;
            pcs.Start();
            // Blocks until the installer exits; the exit code is logged in hex, and any nonzero
            // value ends the run.
            pcs.WaitForExit();
            LogHelper.WriteLog("update install completed exit code ->" + pcs?.ExitCode.ToString("X"), LocalLogPath, LogLevel.Info);
            if (pcs.ExitCode != 0)
            {
                MessageBox.Show("安装程序执行失败 升级失败!", "升级错误");
                LogHelper.PostBILog(new BIUpdateInfo("全量更新", "更新失败", "安装失败"), InstallPath);
                CloseUpdate(true, true);
                return;
            }
            // Waits for the timer to reach 95 and disable itself, so the bar completes its sweep
            // before 100 is shown.
            Thread.Sleep(1000);
            //需非静默安装 防止还在启动
            while (InstallTimer.Enabled)
            {

                Thread.Sleep(100);
            }
            //立即释放
            try
            {
                update.Tools.DirectoryHelper.ProcessDelete(installTempPath);
            }
            catch (Exception e)
            {
                update.Tools.ErrorHelper.ErrorPutting(e, "delete_installTempPath");
            }
            // Shared with the patch path, so both successful routes restart the app and close the
            // updater the same way.
            UpdateComplete();
        }

        /// <summary>
        /// 安装完成
        /// </summary>
        private void UpdateComplete()
        {
            //通知最小化托盘的窗口关闭
            Messenger.Default.Send(new WindowClosingMessage() { Reason = "UpdateComplete" });
            // First sends a WindowClosingMessage with Reason "UpdateComplete" to any registered
            // recipient, then shows 100 and starts AppName from InstallPath with InstallPath as
            // its working directory.
            UpdateProgress(100, "完成.");

            Thread.Sleep(200);
            //启动主程序
            try
            {
                Process pc = new Process();
                // AppName is combined with InstallPath, so it is expected to be a file name or a
                // path relative to the install folder.
                pc.StartInfo.FileName = System.IO.Path.Combine(InstallPath, AppName);
                pc.StartInfo.UseShellExecute = false;
                pc.StartInfo.WorkingDirectory = InstallPath;
                pc.Start();
            }
            catch (Exception e)
            {
                ErrorHelper.ErrorPutting(e, "start acceler");
            }
            // Deletes the temp folder and closes the window, then flushes logs so the final
            // entries are written before the process ends.
            CloseUpdate(true, true);
            LogHelper.WaitLogWriteEnd();
        }

        /// <summary>
        /// Runs on a timer thread; it increments ProgressValue directly, and UpdateProgress then
        /// queues the same value onto the UI thread.
        /// </summary>
        private void InstallTimer_Elapsed(object sender, EventArgs e)
        {
            ProgressValue = ProgressValue + 1;
            UpdateProgress(ProgressValue);
            if (ProgressValue >= 95)
            {
                InstallTimer.Stop();
            }
        }

        /// <summary>
        /// Applies the same 0 to 50 mapping as the DownloadManager handlers.
        /// </summary>
        private void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            UpdateProgress(e.ProgressPercentage * 50 / 100);
        }

        /// <summary>
        /// Blocks the calling thread until UpdateWaiterSet or WebClientDownloadCompleted sets the
        /// shared event.
        /// </summary>
        public void UpdateWaiter()
        {
            Waiter.Waiter.WaitOne();
        }

        public void UpdateWaiterSet()
        {
            Waiter.Waiter.Set();
        }

        /// <summary>
        /// Shows progress 10, copies installTempPath back over InstallPath only if copystatus is
        /// true, removes the temp directory, and closes the updater only when asked.
        /// </summary>
        public void RollBack(bool close = false)
        {
            UpdateProgress(10, "安装失败执行回滚操作.");

            if (copystatus)
            {
                DirectoryHelper.ProcessXcopy(installTempPath, InstallPath);
            }

            if (Directory.Exists(installTempPath))
            {
                DirectoryHelper.ProcessDelete(installTempPath);
            }
            if (close)
            {
                CloseUpdate(true, true);
            }

        }

        /// <summary>
        /// 下载文件完成时执行的操作.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebClientDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Expects the download's UserState to be a WaitWrapper. The finally block sets its
            // event even after an error, so a thread in a wait never hangs; IsExit tells that
            // thread the download was cancelled or failed.
            WaitWrapper wrapper = (WaitWrapper)e.UserState;
            try
            {
                //下载异常    
                if (e.Cancelled || e.Error != null)
                {
                    ErrorHelper.ErrorPutting(e.Error, "download_error");
                    wrapper.IsExit = true;
                }
            }
            finally
            {
                wrapper.Waiter.Set();
            }

        }

        /// <summary>
        /// Removes the temp update folder only when del_temp_file is true, and always schedules
        /// deletion of this executable. Errors are logged, not thrown.
        /// </summary>
        public void CloseUpdate(bool closewin = true,bool del_temp_file =true)
        {
            try
            {
                // Reads TempUpdatePath from the locator's shared Main instance rather than this
                // object; the non-short-circuit & evaluates both operands.
                if (Directory.Exists(ViewModelLocator.Main.TempUpdatePath)&del_temp_file)
                {
                    DirectoryHelper.ProcessDelete(ViewModelLocator.Main.TempUpdatePath);
                }
                // The running executable cannot delete itself, so a separate command shell deletes
                // it two seconds after this call.
                DelayDeleteFile(Process.GetCurrentProcess().MainModule.FileName, 2);
                // Window lookup and closing must run on the UI thread, because callers such as
                // Updater run on a worker thread.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (closewin)
                    {
                        updater.Tools.WindowManagementHelper.WinClose("updater");
                    }
                });
            }
            catch (Exception err)
            {
                ErrorHelper.ErrorPutting(err, "download_error");
            }
        }

        private static void DelayDeleteFile(string fileName, int delaySecond = 2)
        {
            fileName = System.IO.Path.GetFullPath(fileName);
            string dir = System.IO.Path.GetDirectoryName(fileName);
            string file = System.IO.Path.GetFileName(fileName);

            // With delaySecond 2 and file app.exe this gives /c timeout /t 2 && DEL /f "app.exe";
            // the shell runs in the file's directory, so the bare name resolves there.
            string cmdArgument = string.Format("/c timeout /t {0} && DEL /f \"{1}\" ", delaySecond, file);
            var psi = new ProcessStartInfo
            {
                Verb = "runas",
                FileName = "cmd",
                UseShellExecute = false,
                CreateNoWindow = true,

                Arguments = cmdArgument,
                WorkingDirectory = dir,
            };

            Process.Start(psi);
        }

        /// <summary>
        /// Marshals the update onto the UI thread; an empty or whitespace text keeps the previous
        /// tip, which lets download handlers move the bar without clearing the stage message.
        /// </summary>
        public void UpdateProgress(int value, string updatestr = "")
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                ProgressValue = value;
                if (!string.IsNullOrWhiteSpace(updatestr))
                {
                    UpdaterTip = updatestr;
                }
            });
        }

    }
}
