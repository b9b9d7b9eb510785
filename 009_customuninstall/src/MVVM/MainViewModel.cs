using AivmLib;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using custom_uninstall.MVVM.Enum;
using custom_uninstall.UI;
using opaccelerlib;
using opaccelerlib.Extension;
using opaccelerlib.NetService;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace custom_uninstall.MVVM
{
    /// <summary>
    /// View model behind the uninstall confirmation window; one instance is shared through
    /// ViewModelLocator.
    /// </summary>
    public class MainViewModel : ObservableObject
    {
        private bool _UnInstall;
        public bool UnInstall
        {
            get => _UnInstall;
            set => SetProperty(ref _UnInstall, value);
        }

        /// <summary>
        /// Defaults to true, so unless the view clears it the VM images, caches and driver are
        /// removed along with the settings.
        /// </summary>
        private bool _UnInstallAivm = true;
        public bool UnInstallAivm
        {
            get => _UnInstallAivm;
            set => SetProperty(ref _UnInstallAivm, value);
        }

        private string _UnInstallMsg;
        public string UnInstallMsg
        {
            get => _UnInstallMsg;
            set => SetProperty(ref _UnInstallMsg, value);
        }

        private bool _UnInstalling;

        public bool UnInstalling
        {
            get => _UnInstalling;
            set => SetProperty(ref _UnInstalling, value);
        }

        private string _UnInstallTitle;

        public string UnInstallTitle
        {
            get => _UnInstallTitle;
            set => SetProperty(ref _UnInstallTitle, value);
        }
        #region Command
        public ICommand MainWinClosedCommand { get; set; }
        public ICommand MainWinLoadedCommand { get; set; }
        public ICommand ConfirmUnInstallCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        #endregion

        public MainViewModel()
        {
            // Title question shown in the dialog, built from the product name at construction.
            UnInstallTitle = $"是否要卸载 {AppHelper.GetProductName()} ?";
            MainWinLoadedCommand = new RelayCommand<RoutedEventArgs>((e) =>
            {
                // Registers the window that raised Loaded so WinClose can later find it under the
                // same key.
                WindowManagementHelper.AddWin<MainWindow>(e.Source as MainWindow, WindowsResources.MainWin);
            });
            MainWinClosedCommand = new RelayCommand<object>((e) =>
            {
                WindowManagementHelper.WinClose(WindowsResources.MainWin);
            });
            ConfirmUnInstallCommand = new RelayCommand(async () =>
            {
                // UnInstall is forced to true here, so the check below always passes once the
                // command runs.
                UnInstall = true;
                UnInstalling = true;
                if (UnInstall)
                {
                    // Image cache lives under the config path; it is deleted before any settings
                    // are touched.
                    var imgPath = AppHelper.GetConfigPath() + "\\images\\";
                    if (Directory.Exists(imgPath))
                    {
                        DirectoryHelper.DeleteFolder(imgPath, true);
                    }

                    // Starts from every setting key and subtracts the excluded ones, so a newly
                    // added enum member is cleared by default.
                    List<LocalSettingEnum> ls = System.Enum.GetValues(typeof(LocalSettingEnum)).Cast<LocalSettingEnum>().ToList();
                    // Kept for now because the VM block below still reads vm_home_path, and the VM
                    // layout, package and log keys stay in place until Clear runs.
                    List<LocalSettingEnum> exclude_list = new()
                    {
                        LocalSettingEnum.vm_app_dependences,
                        LocalSettingEnum.vm_boot_log_last_path,
                        LocalSettingEnum.local_packages,
                        LocalSettingEnum.local_packageinfo_list,
                        LocalSettingEnum.vm_home_path,
                        LocalSettingEnum.vm_cpu_count,
                        LocalSettingEnum.vm_memory_size,
                        LocalSettingEnum.vm_display,
                        LocalSettingEnum.vm_fps,
                        LocalSettingEnum.vm_phone_info,
                    };
                    // Stored keys are the Description strings, not the member names; for example
                    // android_auto_close_runtime is stored as "android_auto_close_runtime_ex".
                    ls.RemoveAll(x => exclude_list.Contains(x));
                    //清除所有配置
                    OPNetGlobalSetting.MK.RemoveAll(ls.Select(x => x.GetDescription()));
                }

                // The VM steps run only when the user kept UnInstallAivm set.
                if (UnInstall && UnInstallAivm)
                {

                    // File deletion and process kills run off the UI thread so the dialog stays
                    // responsive; UnInstallMsg is set from this worker thread.
                    await Task.Run(() =>
                    {
                        // An empty home path yields "\vms", a path relative to the current drive
                        // root; the guards below decide whether it is deleted.
                        string rom_dir = OPNetGlobalSetting.MK?.GetStringOrDefault(LocalSettingEnum.vm_home_path.GetDescription(), "") + "\\vms";
                        string vm_app_dir = OPNetGlobalSetting.MK?.GetStringOrDefault(LocalSettingEnum.vm_home_path.GetDescription(), "") + "\\apks";
                        //先关闭可能存在的无头实例
                        AivmHelper.Instance.KillHeadless(out _);
                        // Headless instances and the service are stopped first so their files are
                        // not held open during deletion.
                        AivmHelper.Instance.KillAivmSvc();
                        //清除游戏ROM
                        if (Directory.Exists(rom_dir) && !DirectoryHelper.IsRootPath(rom_dir) && !DirectoryHelper.IsNested(Directory.GetCurrentDirectory(), rom_dir))
                        {
                            UnInstallMsg = "正在卸载虚拟机ROM...";
                            DirectoryHelper.DeleteFolder(rom_dir, true);
                        }

                        // Same guards as the ROM folder: the path must exist, must not be a root,
                        // and must not nest with the current directory.
                        if (Directory.Exists(vm_app_dir) && !DirectoryHelper.IsRootPath(vm_app_dir) && !DirectoryHelper.IsNested(Directory.GetCurrentDirectory(), vm_app_dir))
                        {
                            UnInstallMsg = "正在清理虚拟机下载缓存...";
                            DirectoryHelper.DeleteFolder(vm_app_dir, true);
                        }
                        //清理下载窗口的下载
                        var download_dir = OPNetGlobalSetting.MK.GetStringOrDefault(LocalSettingEnum.vm_dowonload_path.GetDescription(), "");
                        // This path reads MK without the null check used above, so MK is assumed
                        // to be non-null here.
                        if (Directory.Exists(download_dir) && !DirectoryHelper.IsRootPath(download_dir) && !DirectoryHelper.IsNested(Directory.GetCurrentDirectory(), download_dir))
                        {
                            UnInstallMsg = "正在清理下载目录...";
                            DirectoryHelper.DeleteFolder(download_dir, true);
                        }
                        UnInstallMsg = "正在卸载虚拟机驱动...";
                        // Driver removal comes after the folders are gone and before the remaining
                        // settings are cleared.
                        AivmHelper.Instance.UnInstallDrive();
                        // Clears every stored setting, including the ones kept back earlier.
                        OPNetGlobalSetting.MK?.Clear();
                    });
                }
                // Reached whether or not the VM block ran; the window closes in both cases.
                UnInstalling = false;
                WindowManagementHelper.WinClose(WindowsResources.MainWin);
            });
            CancelCommand = new RelayCommand(() =>
            {
                WindowManagementHelper.WinClose(WindowsResources.MainWin);
            });
        }
    }
}
