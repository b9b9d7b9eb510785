/*
 * Two message sinks; only Warning may be called without an exception argument.
 */
using System;

namespace LibVlcSharp.Wpf.MemoryView;

/// <summary>
/// 控件与渲染器的日志出口；由调用方实现并赋给 <see cref="VlcMemoryVideoControl.Logger"/>。
/// </summary>
public interface IVlcLog
{
    void Warning(string message, Exception? ex = null);

    void Error(string message, Exception? ex);
}
