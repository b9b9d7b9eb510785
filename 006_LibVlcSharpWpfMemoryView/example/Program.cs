/*
 * Plays the file or URL from the first argument in a 960x540 WPF window holding a
 * VlcMemoryVideoControl, printing playback events and log lines to the console. Playback starts on
 * Loaded, once the control sits in the window, and the control is disposed when the window closes.
 */
using System;
using System.Windows;
using LibVLCSharp.Shared;
using LibVlcSharp.Wpf.MemoryView;

namespace MemoryViewExample;

/// <summary>
/// 示例：窗口里放一个 <see cref="VlcMemoryVideoControl"/>，播放命令行给出的文件或 URL。
/// 用法：MemoryViewExample &lt;文件或URL&gt; [libvlc 所在目录，例如 VLC 的安装目录]
/// </summary>
internal static class Program
{
    /// <summary>
    /// WPF windows need a single-threaded apartment on the UI thread.
    /// </summary>
    [STAThread]
    private static void Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: MemoryViewExample <file-or-url> [libvlc-directory]");
            return;
        }
        // Core.Initialize is called here only when a second argument is given, with that folder as
        // where to load libvlc from.
        if (args.Length > 1)
            Core.Initialize(args[1]);

        var video = new VlcMemoryVideoControl { Logger = new ConsoleLog() };
        video.Playing += (_, _) => Console.WriteLine("playing");
        video.EndReached += (_, _) => Console.WriteLine("end reached");
        video.EncounteredError += (_, e) => Console.WriteLine($"error: {e.ErrorMessage}");

        var window = new Window { Title = args[0], Width = 960, Height = 540, Content = video };
        window.Loaded += (_, _) => video.Play(args[0]);
        window.Closed += (_, _) => video.Dispose();
        new Application().Run(window);
    }

    private sealed class ConsoleLog : IVlcLog
    {
        public void Warning(string message, Exception? ex = null) => Console.WriteLine($"warning: {message} {ex?.Message}");

        public void Error(string message, Exception? ex) => Console.WriteLine($"error: {message} {ex?.Message}");
    }
}
