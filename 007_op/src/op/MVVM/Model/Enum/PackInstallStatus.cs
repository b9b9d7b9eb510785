/*
 * Lists the outcomes a pack install can end in, from timeouts and install errors through virtual
 * machine faults, each member tagged with a readable Description text.
 */
using System.ComponentModel;

namespace op.MVVM.Model.Enum;

/// <summary>
/// 整合包安装状态类型
/// </summary>
public enum PackInstallStatus
{
    [Description("安装超时")]
    timeout,

    [Description("安装失败")]
    install_err,

    [Description("驱动修复")]
    aivm_fix,

    [Description("虚拟机异常")]
    aivm_exception,

    [Description("虚拟机更新驱动安装异常")]
    aivm_drive_update_exception,

    [Description("虚拟机更新rom更新异常")]
    aivm_rom_update_exception,
    
    [Description("游戏启动超时")]
    game_start_timeout,
    
    /// <summary>
    /// The last three members are ROM check results: a violation, an MD5 lookup failure, and a
    /// mismatch with the online copy.
    /// </summary>
    [Description("Rom检测违规")]
    rom_check_illegal,
    
    [Description("Rom获取MD5失败")]
    rom_check_getmd5failed,

    [Description("Rom检测与线上不一致")]
    rom_check_Inconsistent,

}
