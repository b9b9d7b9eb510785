using System;

namespace LibVlcSharp.Wpf.MemoryView;

/// <summary>
/// VLC 报告播放错误事件参数（通过 <see cref="VlcMemoryVideoControl.EncounteredError"/> 传递）。
/// 实例不可变，线程安全。
/// </summary>
public sealed class VlcEncounteredErrorEventArgs : EventArgs
{
    /// <summary>
    /// 触发错误的 VLC 日志文本。
    /// 如果 VLC 未记录到相关日志，此属性为空字符串。
    /// </summary>
	public string ErrorMessage { get; }

    /// <summary>
    /// Only this assembly creates instances; the control passes either the cached VLC log text or
    /// an image-load exception message.
    /// </summary>
    internal VlcEncounteredErrorEventArgs(string errorMessage)
    {
        ErrorMessage = errorMessage;
    }
}
