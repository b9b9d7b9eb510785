using System;
using System.ComponentModel;

namespace op.MVVM.Model.Enum
{
    /// <summary>
    /// Keys for local settings; the Description text is the stored key and can differ from the
    /// member name, so changing a Description orphans values saved under the old key.
    /// </summary>
    public enum LocalSettingEnum
    {
        /// <summary>
        /// 安卓首次提示
        /// </summary>

        [Description("android_first_prompt")]
        android_first_prompt,

        /// <summary>
        /// 安卓启动行为
        /// </summary>

        [Description("android_start_behavior")]
        android_start_behavior,

        /// <summary>
        /// 安卓自动关闭运行时
        /// </summary>

        [Description("android_auto_close_runtime_ex")]
        android_auto_close_runtime,

        /// <summary>
        /// 设置本地的关闭PC行为
        /// </summary>
        [Description("close_gui")]
        close_gui,

        /// <summary>
        /// 设置本地自动开机自启
        /// </summary>
        [Description("auto_startup")]
        auto_startup,
        /// <summary>
        /// 自动登录
        /// </summary>
        [Description("auto_login")]
        auto_login,
        /// <summary>
        /// 全局dns
        /// </summary>
        [Description("remote_dns")]
        remote_dns,
        /// <summary>
        /// 关闭按钮的行为
        /// </summary>
        [Description("totray")]
        totray,

        /// <summary>
        /// 加速的节点的模式
        /// </summary>
        [Description("acc_node_mode")]
        acc_node_mode,

        /// <summary>
        /// 设置本地安卓占用磁盘安装依赖的模拟器位置
        /// </summary>

        [Description("vm_home_path")]
        vm_home_path,

        /// <summary>
        /// 安卓ROM的补丁位置
        /// </summary>

        [Description("update_rom_path")]
        update_rom_path,

        /// <summary>
        /// 驱动更新位置
        /// </summary>

        [Description("update_driver_path")]
        update_driver_path,

        /// <summary>
        /// FPS的开关
        /// </summary>
        [Description("avim_show_fps")]
        avim_show_fps,

        /// <summary>
        /// 本地的包的下载绝对路径
        /// </summary>
        [Description("avim_local_packages")]
        local_packages,

        /// <summary>
        /// 本地的包的数据描述文件列表
        /// </summary>
        [Description("avim_local_packageinfo_list")]
        local_packageinfo_list,

        /// <summary>
        /// Windows的状态保存
        /// </summary>
        [Description("windows_status")]
        windows_status,

        /// <summary>
        /// 运行游戏时是否启动安卓实例
        /// </summary>
        [Description("app_run_start_vm")]
        app_run_start_vm,


        /// <summary>
        /// 虚拟机应用依赖
        /// </summary>
        [Description("vm_app_dependences_new")]
        vm_app_dependences,

        /// <summary>
        /// 虚拟机应用
        /// </summary>
        [Description("vm_app")]
        android_app,

        /// <summary>
        /// 虚拟机多开
        /// </summary>
        [Description("vm_multi_app")]
        android_multi_app,

        /// <summary>
        /// 游戏开始屏幕模式
        /// </summary>
        [Description("sm_pc")]
        sm_pc,

        //虚拟机多语言
        [Description("vm_multi_language")]
        android_multi_language,


        // 虚拟机google workspace下载
        [Description("vm_googleworkspacedwonload")]
        vm_googleworkspacedwonload,

        /// <summary>
        /// 虚拟机依赖
        /// </summary>
        [Description("vm_dependences")]
        vm_dependences,

        /// <summary>
        /// 虚拟机显示
        /// </summary>
        [Description("vm_display")]
        vm_display,

        /// <summary>
        /// 虚拟机CPU数量
        /// </summary>
        [Description("vm_cpu_count")]
        vm_cpu_count,

        /// <summary>
        /// 虚拟机render
        /// </summary>
        [Description("vm_gpu_render")]
        vm_gpu_render,

        /// <summary>
        /// 虚拟机内存
        /// </summary>
        [Description("vm_memory_size")]
        vm_memory_size,

        /// <summary>
        /// 虚拟机帧率
        /// </summary>
        [Description("vm_fps")]
        vm_fps,

        /// <summary>
        /// 虚拟机手机信息
        /// </summary>
        [Description("vm_phone_info")]
        vm_phone_info,

        /// <summary>
        /// 自动删除安装包
        /// </summary>
        [Description("auto_del_pack")]
        auto_del_pack,

        /// <summary>
        /// 用户日志文件地址
        /// </summary>
        [Description("vm_userlog_last_path")]
        vm_userlog_last_path,
        /// <summary>
        /// 日志文件地址
        /// </summary>
        [Description("vm_log_last_path")]
        vm_log_last_path,
        /// <summary>
        /// 启动日志文件地址
        /// </summary>
        [Description("vm_boot_log_last_path")]
        vm_boot_log_last_path,
        /// <summary>
        /// 日志目录地址
        /// </summary>
        [Description("vm_logs_last_path")]
        vm_logs_last_path,
        /// <summary>
        /// 下载文件夹文件地址
        /// </summary>
        [Description("download_save_path")]
        vm_dowonload_path,

        /// <summary>
        /// 配置需要修复的状态
        /// </summary>
        [Description("vm_need_fix")]
        vm_need_fix,

        //控制rom验证
        [Description("enable_rom_check_dev")]
        enable_rom_check,

        /// <summary>
        /// 配置需要清理修复的状态
        /// </summary>
        [Description("vm_need_clear_fix")]
        vm_need_clear_fix,


        /// <summary>
        /// 游戏开始屏幕显示模式
        /// </summary>
        [Description("game_start_screen_mode")]
        game_start_screen_mode,

        /// <summary>
        /// 安卓重置安装
        /// </summary>
        [Description("vm_reset_install")]
        vm_reset_install,

        /// <summary>
        /// 不扫描游戏列表
        /// </summary>
        [Description("no_scan_games")]
        no_scan_games,


        [Description("is_notshow_pc_del")]
        is_notshow_pc_del,

        [Description("is_real_pc_del")]
        is_real_pc_del,

        /// <summary>
        /// 检查用户信息的时间
        /// </summary>
        [Description("check_user_info_time")]
        check_user_info_time,

        /// <summary>
        /// 网站接口设置
        /// </summary>
        [Description("global_debug_url")]
        global_debug_url,
        /// <summary>
        /// 虚拟机关闭设置标记
        /// </summary>
        [Description("vm_close_set_flag")]
        vm_close_set_flag,

        /// <summary>
        /// windows上一次游戏开始屏幕状态
        /// </summary>
        [Description("sm_pc_plat")]
        sm_pc_plat,

        /// <summary>
        /// 网站url地址
        /// </summary>
        [Description("url_debug_config")]
        url_debug_config,

        /// <summary>
        /// 钩子启动APP
        /// </summary>
        [Description("hook_app_start")]
        hook_app_start,

        [Description("ab_first_join")]
        ab_first_join,

        /// <summary>
        /// 钩子启动GP
        /// </summary>
        [Description("hook_gp_start")]
        hook_gp_start,

        /// <summary>
        /// 启用RPC
        /// </summary>
        [Description("open_rpc")]
        open_rpc,

        /// <summary>
        /// 钩子检测的包名
        /// </summary>
        [Description("hook_pkg_name")]
        hook_pkg_name,

        /// <summary>
        /// 弹窗提醒
        /// </summary>
        [Description("block_msg")]
        block_msg,


        /// <summary>
        /// 检查rom版本的时间
        /// </summary>
        [Description("check_rom_time")]
        check_rom_time,


        [Description("rom_weigui_debug")]
        rom_weigui_debug,
        [Description("rom_weigui_md51")]
        rom_weigui_md51,
        [Description("rom_weigui_md52")]
        rom_weigui_md52,
        /// <summary>
        /// 校验错误次数
        /// </summary>
        [Description("rom_check_failed_count")]
        rom_check_failed_count,
        /// <summary>
        /// 删除下载的临时文件
        /// </summary>
        [Description("vm_install_del_tempfile")]
        vm_install_del_tempfile,
        /// <summary>
        /// 延迟 IPV4
        /// </summary>
        [Description("debug_ipv4_delay")]
        debug_ipv4_delay,/// <summary>
                         /// 延迟 IPV6
                         /// </summary>
        [Description("debug_ipv6_delay")]
        debug_ipv6_delay,/// <summary>
                         /// 阈值 IPV4
                         /// </summary>
        [Description("debug_throw_ipv4")]
        debug_throw_ipv4,/// <summary>
                         /// 阈值 IPV6
                         /// </summary>
        [Description("debug_throw_ipv6")]
        debug_throw_ipv6,/// <summary>
                         /// 连接池连接生存时间
                         /// </summary>
        [Description("debug_pooledconnectionlifetime")]
        debug_pooledconnectionlifetime,

        /// <summary>
        /// 版本更新的时间记录
        /// </summary>
        [Description("check_ver_time")]
        check_ver_time,

        /// <summary>
        /// AIVM是否输出日志
        /// </summary>
        [Description("aivm_print_log")]
        aivm_print_log,

        /// <summary>
        /// PC游戏与平台的下载目录
        /// </summary>
        [Description("pc_game_download_path")]
        pc_game_download_path,
        [Description("pc_plat_download_path")]
        pc_plat_download_path,
        /// <summary>
        /// 登录的用户（LocalUserInfo 的 JSON：rid、isAdult），由登录写入
        /// </summary>
        [Description("op_user_info")]
        op_user_info,
        /// <summary>
        /// Last member has no trailing comma; add one before appending new keys.
        /// </summary>
        [Description("today_already_alert_count")]
        today_already_alert_count

    }
}
