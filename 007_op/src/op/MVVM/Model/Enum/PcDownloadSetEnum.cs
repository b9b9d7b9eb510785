using System.ComponentModel;

namespace op.MVVM.Model.Enum;

/// <summary>
/// How the download dialog gets a PC game; its CurrentSet holds the Description.
/// </summary>
public enum PcDownloadSetEnum
{
    [Description("一键下载")] Onekey_Download,
    [Description("手动设置")] Manual_Set,
}
