using System.ComponentModel;

namespace custom_uninstall.MVVM
{
    /// <summary>
    /// Local setting keys. Code stores and looks up each value under its Description string, which
    /// can differ from the member name, so renaming a member does not change its stored key, but
    /// editing a Description does.
    /// </summary>
    public enum LocalSettingEnum
    {
        /// <summary>
        /// 安卓默认显示第一选项卡
        /// </summary>
        [Description("android_first_prompt")]
        android_first_prompt,
        /// <summary>
        ///安卓启动器打开的行为
        /// </summary>
        [Description("android_start_behavior")]
        android_start_behavior,
        /// <summary>
        /// 安卓启动器是否自动关闭安卓运行时
        /// </summary>
        [Description("android_auto_close_runtime_ex")]
        android_auto_close_runtime,
        /// <summary>
        /// 是否还在主窗口
        /// </summary>
        [Description("close_gui")]
        close_gui,
        /// <summary>
        /// 自动启动
        /// </summary>
        [Description("auto_startup")]
        auto_startup,
        /// <summary>
        /// 自动登录
        /// </summary>
        [Description("auto_login")]
        auto_login,
        /// <summary>
        /// 全局代理自动识别DNS
        /// </summary>
        [Description("remote_dns")]
        remote_dns,
        /// <summary>
        /// 关闭是最小化到托盘
        /// </summary>
        [Description("totray")]
        totray,
        /// <summary>
        /// 设置默认的加速模式(全局或智能) 默认智能
        /// </summary>
        [Description("acc_node_mode")]
        acc_node_mode,
        /// <summary>
        /// 游戏ROM保存目录
        /// </summary>
        [Description("vm_home_path")]
        vm_home_path,
        /// <summary>
        /// 更新ROM文件保存目录
        /// </summary>
        [Description("update_rom_path")]
        update_rom_path,
        /// <summary>
        /// 更新引擎驱动文件保存目录
        /// </summary>
        [Description("update_driver_path")]
        update_driver_path,
        /// <summary>
        /// 网游平台显示帧率
        /// </summary>
        [Description("avim_show_fps")]
        avim_show_fps,
        /// <summary>
        /// 虚拟机的应用列表
        /// </summary>
        [Description("avim_local_packages")]
        local_packages,
        /// <summary>
        /// 虚拟机应用的详细信息列表
        /// </summary>
        [Description("avim_local_packageinfo_list")]
        local_packageinfo_list,
        /// <summary>
        /// 虚拟机窗口的状态
        /// </summary>
        [Description("windows_status")]
        windows_status,
        /// <summary>
        /// 应用启动过程中启动虚拟机
        /// </summary>
        [Description("app_run_start_vm")]
        app_run_start_vm,

        /// <summary>
        /// 虚拟机的应用依赖包列表 自动修复
        /// </summary>
        [Description("vm_app_dependences_new")]
        vm_app_dependences,
        /// <summary>
        /// 虚拟机下载的APP文件目录
        /// </summary>
        [Description("vm_app")]
        android_app,
        /// <summary>
        /// 虚拟机下载的APK/ROM/驱动文件目录
        /// </summary>
        [Description("vm_multi_app")]
        android_multi_app,
        /// <summary>
        /// 游戏引擎PC端的下载目录
        /// </summary>
        [Description("sm_pc")]
        sm_pc,
        /// <summary>
        /// 虚拟机下载的多语言依赖包文件目录
        /// </summary>
        [Description("vm_multi_language")]
        android_multi_language,
        /// <summary>
        /// 应用启动时自动从服务器拉取谷歌文件执行下载
        /// </summary>
        [Description("vm_googleworkspacedwonload")]
        vm_googleworkspacedwonload,
        /// <summary>
        /// 引擎的依赖
        /// </summary>
        [Description("vm_dependences")]
        vm_dependences,
        /// <summary>
        /// 虚拟机的分辨率设置
        /// </summary>
        [Description("vm_display")]
        vm_display,
        /// <summary>
        /// 虚拟机的CPU核心
        /// </summary>
        [Description("vm_cpu_count")]
        vm_cpu_count,
        /// <summary>
        /// vm_gpu_render
        /// </summary>
        [Description("vm_gpu_render")]
        vm_gpu_render,
        /// <summary>
        /// 虚拟机的内存大小设置
        /// </summary>
        [Description("vm_memory_size")]
        vm_memory_size,
        /// <summary>
        /// 虚拟机的FPS设置
        /// </summary>
        [Description("vm_fps")]
        vm_fps,
        /// <summary>
        /// 虚拟机的设备信息
        /// </summary>
        [Description("vm_phone_info")]
        vm_phone_info,
        /// <summary>
        /// 引擎安装应用完成后自动删除文件默认开启
        /// </summary>
        [Description("auto_del_pack")]
        auto_del_pack,
        /// <summary>
        /// 引擎用户日志的保存目录
        /// </summary>
        [Description("vm_userlog_last_path")]
        vm_userlog_last_path,
        /// <summary>
        /// 引擎日志的保存目录
        /// </summary>
        [Description("vm_log_last_path")]
        vm_log_last_path,
        /// <summary>
        /// 引擎Boot启动日志的保存目录
        /// </summary>
        [Description("vm_boot_log_last_path")]
        vm_boot_log_last_path,
        /// <summary>
        /// Key "vm_logs_last_path", which is separate from vm_log_last_path above it.
        /// </summary>
        [Description("vm_logs_last_path")]
        vm_logs_last_path,
        /// <summary>
        /// 下载窗口-下载目录
        /// </summary>
        [Description("download_save_path")]
        vm_dowonload_path,
        /// <summary>
        /// 引擎修复
        /// </summary>
        [Description("vm_need_fix")]
        vm_need_fix,
        /// <summary>
        /// 引擎ROM自动检查 DEV
        /// </summary>
        [Description("enable_rom_check_dev")]
        enable_rom_check,
        /// <summary>
        /// vm_need_clear_fix
        /// </summary>
        [Description("vm_need_clear_fix")]
        vm_need_clear_fix,

        /// <summary>
        /// 小游戏启动窗口模式
        /// </summary>
        [Description("game_start_screen_mode")]
        game_start_screen_mode,
        /// <summary>
        /// vm_reset_install
        /// </summary>
        [Description("vm_reset_install")]
        vm_reset_install,
        /// <summary>
        /// no_scan_games
        /// </summary>
        [Description("no_scan_games")]
        no_scan_games,
        /// <summary>
        /// 设置勿扰桌面图标白名单 开关
        /// </summary>
        [Description("is_notshow_pc_del")]
        is_notshow_pc_del,
        /// <summary>
        /// 是否需要真实删除(activechoose, is_notshow_pc_del)
        /// </summary>
        [Description("is_real_pc_del")]
        is_real_pc_del,
        /// <summary>
        /// 上次校验用户登录信息完整性的时间
        /// </summary>
        [Description("check_user_info_time")]
        check_user_info_time,
        /// <summary>
        /// 是否使用预发布环境域名
        /// </summary>
        [Description("global_debug_url")]
        global_debug_url,
        /// <summary>
        /// 虚拟机窗口关闭标识 windows/admin
        /// </summary>
        [Description("vm_close_set_flag")]
        vm_close_set_flag,
        /// <summary>
        /// PC端的下载缓存
        /// </summary>
        [Description("sm_pc_plat")]
        sm_pc_plat,
        /// <summary>
        /// 自定义 配置下载URL 配置文件
        /// </summary>
        [Description("url_debug_config")]
        url_debug_config,
        /// <summary>
        /// vm_start_app
        /// </summary>
        [Description("hook_app_start")]
        hook_app_start,
        /// <summary>
        /// vm_first_join
        /// </summary>
        [Description("ab_first_join")]
        ab_first_join,
        /// <summary>
        /// vm_start_gp
        /// </summary>
        [Description("hook_gp_start")]
        hook_gp_start,
        /// <summary>
        /// vm_rpc_development
        /// </summary>
        [Description("open_rpc")]
        open_rpc,
        /// <summary>
        /// vm_app_pkg
        /// </summary>
        [Description("hook_pkg_name")]
        hook_pkg_name,
        /// <summary>
        /// 防止提示过多 同一个事件60秒内只提示一次
        /// </summary>
        [Description("block_msg")]
        block_msg,
        /// <summary>
        /// check_rom_time
        /// </summary>
        [Description("check_rom_time")]
        check_rom_time,
        /// <summary>
        /// rom_weigui_debug
        /// </summary>
        [Description("rom_weigui_debug")]
        rom_weigui_debug,
        /// <summary>
        /// rom_weigui_md51
        /// </summary>
        [Description("rom_weigui_md51")]
        rom_weigui_md51,
        /// <summary>
        /// rom_weigui_md52
        /// </summary>
        [Description("rom_weigui_md52")]
        rom_weigui_md52,
        /// <summary>
        /// On uninstall every key not in the exclude list is removed, so new members
        /// are cleared unless they are added to that list.
        /// </summary>
        [Description("rom_check_failed_count")]
        rom_check_failed_count,
        // Keys of the later release (the full uninstaller's exclude list and log paths).
        [Description("agency_state")]
        AgencyState,
        [Description("terms_")]
        Terms_,
        [Description("privacy_")]
        Privacy_,
        [Description("one_click_net")]
        OneClickNet,
        [Description("last_selected_skin")]
        LastSelectedSkin,
        [Description("al_update_process_pid")]
        ALUpdateProcess_PID,
        [Description("al_update_path")]
        ALUpdatePath,
        [Description("upload_rt")]
        UploadRT,

        // The names below are the later release's names for keys listed above: same value, same stored key.
        // They stand last, so that no member after them is numbered from them.
        [Description("vm_home_path")]
        VMROMInstalledPath = vm_home_path,
        [Description("download_save_path")]
        ALDownLoadPath = vm_dowonload_path,
        [Description("vm_boot_log_last_path")]
        KeepLogBootLogPath = vm_boot_log_last_path,
        [Description("vm_log_last_path")]
        KeepLogVMLogPath = vm_log_last_path,
        [Description("vm_userlog_last_path")]
        KeepLogVMVBOXLogPath = vm_userlog_last_path,
        [Description("vm_logs_last_path")]
        KeepLogVMVBOXLogPADPath = vm_logs_last_path
    }
}
