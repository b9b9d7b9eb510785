/*
 * Plays media through LibVLC into a renderer that draws decoded frames onto a WPF Image, and shows
 * still-image files directly through BitmapImage without LibVLC. Each video Play call stops the
 * current MediaPlayer, swaps in a successor renderer with copied options, attaches it, and starts
 * the media. The replaced renderer is queued and disposed later by a background drain task. Player
 * events arrive from LibVLC and are re-raised with each subscriber isolated. End-of-media and
 * error callbacks queue player teardown on the UI thread. Stops run on the thread pool while the
 * UI thread pumps a DispatcherFrame, with a bounded wait.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LibVLCSharp.Shared;
using Task = System.Threading.Tasks.Task;

namespace LibVlcSharp.Wpf.MemoryView;

/// <summary>
/// WPF 视频控件：LibVLC 解码到托管内存，经 <see cref="Image"/> 无 SwapChain 显示。
/// 提供完整的生命周期管理：播放 / 停止 / 释放，以及旋转延迟释放支持。
/// </summary>
public class VlcMemoryVideoControl : UserControl, IDisposable
{
    // ── 静态空回调：分离后的视频回调，直接丢弃 ────────────

    private static void DetachedVideoUnlock(nint opaque, nint picture, nint planes) { /* 丢弃 */ }
    private static void DetachedVideoDisplay(nint opaque, nint picture) { /* 丢弃 */ }

    // ── 私有字段 ────────────────────────────────────────────

    private readonly Image _videoImage;
    /// <summary>
    /// The active renderer is replaced on every rotation rather than reset, so any reference held
    /// elsewhere keeps pointing at the retired instance.
    /// </summary>
    private VlcMemoryVideoRenderer _renderer;
    /// <summary>
    /// Kept apart from _videoImage.Stretch because fallback images force UniformToFill;
    /// ClearFallbackImageStretchMode writes this value back.
    /// </summary>
    private Stretch _videoStretchSetting = Stretch.Uniform;
    /// <summary>
    /// While true, the VideoStretch setter only stores the new value and does not apply it to the
    /// Image.
    /// </summary>
    private bool _showingFallbackImage;

    private LibVLC? _libVLC;
    private MediaPlayer? _mediaPlayer;
    /// <summary>
    /// Set when handlers are added in EnsureMediaPlayer and cleared by UnhookMediaPlayerEvents, so
    /// handlers are removed at most once per player.
    /// </summary>
    private bool _playerEventsHooked;
    private bool _disposed;
    private IVlcLog? _logger;

    // ── 静态图片状态 ────────────────────────────────────────

    private bool _staticImageDisplayed;

    // ── 延迟释放渲染器队列 ────────────────────────────────

    private readonly object _retiredRenderersLock = new();
    /// <summary>
    /// Renderers swapped out by ActivateNewRendererForNextPlayback wait here before Dispose; every
    /// access is under _retiredRenderersLock.
    /// </summary>
    private readonly Queue<VlcMemoryVideoRenderer> _retiredRenderers = new();
    /// <summary>
    /// 0 when no drain task runs, 1 while one does; CompareExchange lets only one caller start a
    /// task.
    /// </summary>
    private int _retiredRendererDrainGate;

    /// <summary>
    /// VLC 运行时最近报告的警告/错误消息缓存；每次开始新播放时由 <see cref="Play(string)"/> 重置。
    /// </summary>
    private volatile string _lastVlcLogError = string.Empty;

    // ── 公共属性 ────────────────────────────────────────────

    /// <summary>
    /// 为 <c>true</c> 时，<see cref="MediaPlayer.EndReached"/> 后会在 UI 线程冻结最后一帧、停止并释放底层 <see cref="MediaPlayer"/>，
    /// 下一次 <see cref="Play(string)"/> 时重新创建。
    /// </summary>
    public bool ReleaseMediaPlayerWhenPlaybackEnds { get; set; } = true;

    /// <summary>
    /// StopMediaPlayerBlocking raises any value under 1000 to 1000, so setting 0 still waits one
    /// second.
    /// </summary>
    public int StopWaitTimeoutMs { get; set; } = 25_000;

    /// <summary>旋转为新内核延迟释放时，放行旧实例前再缓冲的毫秒数以便 libVLC unlock 收尾。</summary>
    public int RetiredRendererReleaseDelayMs { get; set; } = 400;

    /// <summary>延迟释放挂起队列上限；超出时立刻释放最老实例以压制峰值。</summary>
    public int RetiredRendererMaxPending { get; set; } = 8;

    /// <summary>创建 VlcMemoryVideoControl 实例。</summary>
    public VlcMemoryVideoControl()
    {
        Background = Brushes.Black;
        _videoImage = new Image { Stretch = _videoStretchSetting };
        _videoImage.ClipToBounds = true;
        Content = _videoImage;
        // The first renderer gets no logger here; the Logger setter passes it on later, and
        // successors copy it in CreateSuccessorRenderer.
        _renderer = new VlcMemoryVideoRenderer(_videoImage);
    }

    /// <summary>日志记录器；<c>null</c> 时日志静默丢弃。</summary>
    public IVlcLog? Logger
    {
        get => _logger;
        set
        {
            _logger = value;
            // Only the active renderer is updated; renderers already in the retired queue keep the
            // logger they had.
            _renderer.SetLogger(value);
        }
    }

    /// <summary>控制图像在控件内的拉伸模式。</summary>
    public Stretch VideoStretch
    {
        get => _videoStretchSetting;
        set
        {
            _videoStretchSetting = value;
            // Applied at once only in normal video display; during a fallback image the stored
            // value takes effect when ClearFallbackImageStretchMode runs.
            if (!_showingFallbackImage)
                _videoImage.Stretch = value;
        }
    }

    /// <summary>透传给渲染器的保留首帧 JPEG 选项。</summary>
    public bool HoldFirstFrameAsJpeg
    {
        // These pass-throughs read and write whichever renderer is active now; rotation copies
        // them onto the successor, so settings survive across playbacks.
        get => _renderer.HoldFirstFrameAsJpeg;
        set => _renderer.HoldFirstFrameAsJpeg = value;
    }

    /// <summary>透传给渲染器的首帧 JPEG 质量（1–100）。</summary>
    public int FirstFrameJpegQuality
    {
        get => _renderer.FirstFrameJpegQuality;
        set => _renderer.FirstFrameJpegQuality = value;
    }

    /// <summary>透传给渲染器的紧凑缓冲模式。</summary>
    public bool TightVideoBufferSize
    {
        get => _renderer.TightVideoBufferSize;
        set => _renderer.TightVideoBufferSize = value;
    }

    /// <summary>透传给渲染器的最大解码宽度（<c>null</c> 表示不限制）。</summary>
    public uint? MaxDecodeWidth
    {
        get => _renderer.MaxDecodeWidth;
        set => _renderer.MaxDecodeWidth = value;
    }

    /// <summary>透传给渲染器的最大解码高度（<c>null</c> 表示不限制）。</summary>
    public uint? MaxDecodeHeight
    {
        get => _renderer.MaxDecodeHeight;
        set => _renderer.MaxDecodeHeight = value;
    }

    /// <summary>透传给渲染器的最大显示帧率（fps）。0 或负数表示不限制。</summary>
    public double MaxDisplayFps
    {
        get => _renderer.MaxDisplayFps;
        set => _renderer.MaxDisplayFps = value;
    }

    /// <summary>LibVLC 构造时追加的原生选项（在内置默认选项之后）。</summary>
    public IList<string>? AdditionalLibVlcOptions { get; set; }

    /// <summary>底层 <see cref="MediaPlayer"/>；未调用 <see cref="EnsureMediaPlayer"/> 时为 <c>null</c>。</summary>
    public MediaPlayer? MediaPlayer => _mediaPlayer;
    /// <summary>底层 <see cref="LibVLC"/>；未初始化时为 <c>null</c>。</summary>
    public LibVLC? LibVLC => _libVLC;

    // ── 事件 ────────────────────────────────────────────────

    /// <summary>播放器进入播放状态时触发。</summary>
    public event EventHandler? Playing;
    /// <summary>播放器暂停时触发。</summary>
    public event EventHandler? Paused;
    /// <summary>播放器停止时触发。</summary>
    public event EventHandler? Stopped;
    /// <summary>当前文件播完时触发（表示「播放完成」，而非主动停止）；仅在 <see cref="ReleaseMediaPlayerWhenPlaybackEnds"/> 为 <c>true</c> 时自动 Stop。</summary>
    public event EventHandler? EndReached;
    /// <summary>媒体播放出错时触发。包含 LibVLC 报告的原始错误消息文本。</summary>
    public event EventHandler<VlcEncounteredErrorEventArgs>? EncounteredError;

    // ── 公共方法：初始化 ─────────────────────────────────────

    /// <summary>创建 LibVLC 实例（构造默认带 <c>--avcodec-hw=none</c> 等选项）。仅首次调用时初始化，之后幂等。</summary>
    public void InitializeLibVlc()
    {
        ThrowIfDisposed();
        if (_libVLC is not null) return;

        // Built-in defaults come first, and AdditionalLibVlcOptions are appended after them in the
        // same argument array.
        var options = new List<string>
        {
            "--network-caching=300",
            "--file-caching=200",
            "--http-reconnect",
            "--no-audio-time-stretch",
            "--avcodec-hw=none"
        };
        var extra = AdditionalLibVlcOptions;
        // A null or empty list adds nothing.
        if (extra is { Count: > 0 })
            options.AddRange(extra);

        try
        {
            // If construction throws, _libVLC stays null, so a later call tries again instead of
            // returning early.
            _libVLC = new LibVLC(options.ToArray());
            _libVLC.Log += OnLibVlcLog;
        }
        catch (Exception ex)
        {
            _logger?.Error("[VlcMemoryVideoControl] LibVLC 构造失败", ex);
            throw;
        }
    }

    /// <summary>把 VLC 警告/错误日志写入缓存，供 <see cref="OnMediaEncounteredError"/> 附加到事件参数中。</summary>
    private void OnLibVlcLog(object? sender, LogEventArgs e)
    {
        // Only warnings and errors overwrite the cache, so it holds the latest one. An error
        // followed by a warning leaves the warning text. A null message becomes an empty string.
        if (e.Level is LogLevel.Warning or LogLevel.Error)
            _lastVlcLogError = e.Message ?? string.Empty;
    }

    /// <summary>确保底层 <see cref="LibVLCSharp.Shared.MediaPlayer"/> 已创建并绑定渲染器；幂等。</summary>
    public void EnsureMediaPlayer()
    {
        ThrowIfDisposed();
        InitializeLibVlc();

        // An existing player is reused: options are reapplied but it is neither attached nor
        // hooked again.
        if (_mediaPlayer is not null)
        {
            ApplyRendererOptions();
            return;
        }

        // InitializeLibVlc either sets _libVLC or throws, so it is non-null here.
        _mediaPlayer = new MediaPlayer(_libVLC!);
        ApplyRendererOptions();
        // The renderer is attached before the event handlers are added and before anything is
        // played.
        _renderer.Attach(_mediaPlayer);

        _mediaPlayer.Playing += OnMediaPlaying;
        _mediaPlayer.Paused += OnMediaPaused;
        _mediaPlayer.Stopped += OnMediaStopped;
        _mediaPlayer.EndReached += OnEndReached;
        _mediaPlayer.EncounteredError += OnMediaEncounteredError;
        _playerEventsHooked = true;
    }

    /// <summary>
    /// These run on whatever thread LibVLC raises them on; subscribers must marshal to the UI
    /// thread themselves.
    /// </summary>
    private void OnMediaPlaying(object? sender, EventArgs e) => SafeRaise(Playing, e);
    private void OnMediaPaused(object? sender, EventArgs e) => SafeRaise(Paused, e);
    private void OnMediaStopped(object? sender, EventArgs e) => SafeRaise(Stopped, e);

    /// <summary>
    /// Raises EncounteredError at once with the cached log text, then queues teardown of the failed
    /// player on the UI thread.
    /// </summary>
    private void OnMediaEncounteredError(object? sender, EventArgs e)
    {
        // The text is whatever warning or error was logged last; only Play(string) clears the
        // cache, so it may be empty or come from earlier output.
        var errorText = _lastVlcLogError;

        var args = new VlcEncounteredErrorEventArgs(errorText);
        _logger?.Warning($"[VlcMemoryVideoControl] LibVLC 报告错误: {(string.IsNullOrEmpty(errorText) ? "(无错误描述)" : errorText)}");
        SafeRaise(EncounteredError, args);

        // The failing player is captured now, so the queued work acts on it even if _mediaPlayer
        // has been replaced by the time the work runs.
        var failedPlayer = sender as MediaPlayer ?? _mediaPlayer;
        // BeginInvoke only queues the work, so the LibVLC callback returns without waiting for
        // Stop.
        Dispatcher.BeginInvoke(() =>
        {
            try
            {
                // Dispose may have run between queuing and execution; it already released the
                // player.
                if (_disposed || failedPlayer is null) return;
                _logger?.Warning("[VlcMemoryVideoControl] 媒体出错，正在释放播放器资源");
                // Only the current player is unhooked and cleared; a stale player is just stopped
                // and disposed so that the live player, and the renderer it draws to, stay untouched.
                if (ReferenceEquals(_mediaPlayer, failedPlayer))
                {
                    // Order matters: stop, unhook while _mediaPlayer still points at this player,
                    // dispose, clear the field, then rotate to a cleared renderer. The next Play
                    // then builds a fresh player through EnsureMediaPlayer.
                    StopMediaPlayerBlocking(failedPlayer);
                    UnhookMediaPlayerEvents();
                    try { failedPlayer.Dispose(); } catch { }
                    _mediaPlayer = null;
                    ActivateNewRendererForNextPlayback(clearDisplay: true);
                }
                else
                {
                    try
                    {
                        StopMediaPlayerBlocking(failedPlayer);
                        try { failedPlayer.Dispose(); } catch { }
                    }
                    catch { }
                    // With no live player left, the renderer is still rotated so the failed output
                    // is cleared from the display.
                    if (_mediaPlayer is null)
                        ActivateNewRendererForNextPlayback(clearDisplay: true);
                }
            }
            catch { }
        }, DispatcherPriority.Normal);
    }

    /// <summary>
    /// Calls each delegate separately with the control as sender, so a throwing subscriber is
    /// logged and the remaining subscribers still run.
    /// </summary>
    private void SafeRaise(EventHandler? handler, EventArgs e)
    {
        if (handler is null) return;
        foreach (var d in handler.GetInvocationList())
        {
            try { ((EventHandler)d).Invoke(this, e); }
            catch (Exception ex) { _logger?.Warning("[VlcMemoryVideoControl] 事件订阅者异常（已忽略）", ex); }
        }
    }

    /// <summary>
    /// Generic twin of the method above, used for EncounteredError with its typed arguments.
    /// </summary>
    private void SafeRaise<TArgs>(EventHandler<TArgs>? handler, TArgs e) where TArgs : EventArgs
    {
        if (handler is null) return;
        foreach (var d in handler.GetInvocationList())
        {
            try { ((EventHandler<TArgs>)d).Invoke(this, e); }
            catch (Exception ex) { _logger?.Warning("[VlcMemoryVideoControl] 事件订阅者异常（已忽略）", ex); }
        }
    }

    private void OnEndReached(object? sender, EventArgs e)
    {
        // Subscribers are notified on the LibVLC thread before any teardown, whatever
        // ReleaseMediaPlayerWhenPlaybackEnds is set to.
        SafeRaise(EndReached, e);
        if (!ReleaseMediaPlayerWhenPlaybackEnds) return;
        Dispatcher.BeginInvoke(() =>
        {
            try
            {
                if (_disposed) return;

                // Reads the current field when the queued work runs, not the event sender; the
                // state check below skips players that have already started new media.
                var endedPlayer = _mediaPlayer;
                if (endedPlayer is null) return;
                if (!ShouldTearDownPlayerAfterNativeEnd(endedPlayer, _logger)) return;

                // The last frame is frozen before Stop, and the rotation does not clear the
                // display, so the final image stays visible after the player is gone.
                _renderer.FreezeLastDisplayedFrame();
                StopMediaPlayerBlocking(endedPlayer);
                ActivateNewRendererForNextPlayback(clearDisplay: false);

                // Unhooking must come before the field is nulled, because UnhookMediaPlayerEvents
                // works on _mediaPlayer.
                UnhookMediaPlayerEvents();
                try { endedPlayer.Dispose(); } catch { }
                _mediaPlayer = null;
            }
            catch { }
        }, DispatcherPriority.Normal);
    }

    /// <summary>若 native 尚在输出则返回 false，以兼容长短文件几乎同时触顶的竞态。</summary>
    private static bool ShouldTearDownPlayerAfterNativeEnd(MediaPlayer player, IVlcLog? logger)
    {
        try
        {
            // IsPlaying true means a new Play already started on this player, so it is kept.
            if (player.IsPlaying) return false;

            // Only Stopped or Ended allow teardown; Opening, Buffering, Paused or Error leave the
            // player in place.
            return player.State is VLCState.Stopped or VLCState.Ended;
        }
        catch (Exception ex)
        {
            logger?.Warning("[VlcMemoryVideoControl] 读取播放状态失败，跳过播完销毁", ex);
            return false;
        }
    }

    private void UnhookMediaPlayerEvents()
    {
        // Does nothing when there is no player or its handlers were already removed.
        if (_mediaPlayer is null || !_playerEventsHooked) return;
        _mediaPlayer.Playing -= OnMediaPlaying;
        _mediaPlayer.Paused -= OnMediaPaused;
        _mediaPlayer.Stopped -= OnMediaStopped;
        _mediaPlayer.EndReached -= OnEndReached;
        _mediaPlayer.EncounteredError -= OnMediaEncounteredError;
        _playerEventsHooked = false;
    }

    private void ApplyRendererOptions()
    {
        _renderer.HoldFirstFrameAsJpeg = HoldFirstFrameAsJpeg;
        _renderer.FirstFrameJpegQuality = FirstFrameJpegQuality;
        _renderer.TightVideoBufferSize = TightVideoBufferSize;
        _renderer.MaxDecodeWidth = MaxDecodeWidth;
        _renderer.MaxDecodeHeight = MaxDecodeHeight;
        _renderer.MaxDisplayFps = MaxDisplayFps;
    }

    private VlcMemoryVideoRenderer CreateSuccessorRenderer(VlcMemoryVideoRenderer copyOptionsFrom)
    {
        // The successor shares the same Image, gets the control's current logger, and copies all
        // six display and decode options from the given renderer.
        var successor = new VlcMemoryVideoRenderer(_videoImage);
        successor.SetLogger(_logger);
        successor.HoldFirstFrameAsJpeg = copyOptionsFrom.HoldFirstFrameAsJpeg;
        successor.FirstFrameJpegQuality = copyOptionsFrom.FirstFrameJpegQuality;
        successor.TightVideoBufferSize = copyOptionsFrom.TightVideoBufferSize;
        successor.MaxDecodeWidth = copyOptionsFrom.MaxDecodeWidth;
        successor.MaxDecodeHeight = copyOptionsFrom.MaxDecodeHeight;
        successor.MaxDisplayFps = copyOptionsFrom.MaxDisplayFps;
        return successor;
    }

    private void ActivateNewRendererForNextPlayback(bool clearDisplay)
    {
        // The successor becomes active before the old renderer is queued. The old one is not
        // disposed here, so its release waits for the background drain.
        var retired = _renderer;
        _renderer = CreateSuccessorRenderer(retired);
        if (clearDisplay)
            _renderer.ClearForNewPlay();
        // Queuing may dispose older retired renderers at once if the pending cap is reached.
        EnqueueRendererForDelayedRelease(retired);
    }

    /// <summary>播放器完整释放后同步替换渲染器：先清空延迟释放队列，再立即释放旧实例。</summary>
    private void SyncRotateActiveRendererAfterFullTeardown(bool clearDisplay)
    {
        // Flushing first means every older renderer is disposed before the active one, all on the
        // calling thread.
        SyncFlushRetiredRenderersQueue();

        var old = _renderer;
        var fresh = CreateSuccessorRenderer(old);
        // Disposed at once instead of queued because the player feeding it has already been
        // stopped and disposed.
        try { old.Dispose(); } catch { }
        _renderer = fresh;
        if (clearDisplay)
            _renderer.ClearForNewPlay();
    }

    private void SyncFlushRetiredRenderersQueue(bool releaseFirstFrameCaches = false)
    {
        // Disposes everything left under the lock; each failure is swallowed so one bad renderer
        // does not stop the flush. The cache flag is set only by Dispose.
        lock (_retiredRenderersLock)
        {
            while (_retiredRenderers.Count > 0)
            {
                try
                {
                    var retired = _retiredRenderers.Dequeue();
                    if (releaseFirstFrameCaches)
                        retired.ReleaseFirstFrameCachesForControlDispose();
                    retired.Dispose();
                }
                catch { }
            }
        }
    }

    private void EnqueueRendererForDelayedRelease(VlcMemoryVideoRenderer retired)
    {
        // Cap is at least 1. With the default 8 and eight already queued, the oldest is disposed
        // synchronously and the new one is added, giving eight again; with 0 or a negative value
        // only the newest is kept.
        var cap = Math.Max(1, RetiredRendererMaxPending);
        lock (_retiredRenderersLock)
        {
            while (_retiredRenderers.Count >= cap)
            {
                try { _retiredRenderers.Dequeue().Dispose(); }
                catch { }
            }
            _retiredRenderers.Enqueue(retired);
        }
        // Started after the enqueue so a running or new drain task sees this item.
        KickRetiredRendererDrain();
    }

    private void KickRetiredRendererDrain()
    {
        // Only the caller that moves the gate from 0 to 1 starts a task; others return because the
        // running task loops until the queue is empty.
        if (Interlocked.CompareExchange(ref _retiredRendererDrainGate, 1, 0) != 0)
            return;

        _ = Task.Run(async () =>
        {
            try
            {
                while (true)
                {
                    // The delay is re-read on every pass and clamped to 0–60000 ms. With 400 ms
                    // and three renderers queued, they are disposed at about 400, 800 and 1200 ms.
                    var ms = Math.Clamp(RetiredRendererReleaseDelayMs, 0, 60_000);
                    if (ms > 0)
                        await Task.Delay(ms).ConfigureAwait(false);

                    VlcMemoryVideoRenderer next;
                    lock (_retiredRenderersLock)
                    {
                        if (_retiredRenderers.Count == 0)
                            break;
                        next = _retiredRenderers.Dequeue();
                    }

                    // Dispose runs outside the lock so enqueuers are not blocked while a renderer
                    // releases its resources.
                    try { next.Dispose(); }
                    catch { }
                }
            }
            finally
            {
                // After the gate opens, the queue is checked again: an item added after the loop
                // saw it empty, but while the gate was still 1, would otherwise wait for the next
                // enqueue.
                Interlocked.Exchange(ref _retiredRendererDrainGate, 0);

                lock (_retiredRenderersLock)
                {
                    if (_retiredRenderers.Count > 0)
                        KickRetiredRendererDrain();
                }
            }
        });
    }

    // ── 公共方法：播放 ──────────────────────────────────────

    /// <summary>按路径播放：绝对/相对路径、UNC、pack://、file:// 或 http/https 等 URL；内部自动选取 FromLocation 或 FromPath。支持图片直接显示。</summary>
    public void Play(string pathOrUri)
    {
        // Still images are recognised by extension and shown without LibVLC; every other input
        // goes to the player.
        ThrowIfDisposed();

        // 每次开始新播放时重置错误缓存
        _lastVlcLogError = string.Empty;

        if (IsStaticImagePath(pathOrUri))
        {
            // 回收旧渲染器（延迟释放）并替换为全新实例，让图片独立无干扰
            StopMediaPlayerIfRunning();
            // The player is only stopped here, not disposed, so the next video Play reuses it.
            ActivateNewRendererForNextPlayback(clearDisplay: true);
            ShowStaticImage(pathOrUri);
        }
        else
        {
            _staticImageDisplayed = false;
            ClearFallbackImageStretchMode();
            EnsureMediaPlayer();
            ApplyRendererOptions();
            if (_libVLC is null || _mediaPlayer is null) throw new InvalidOperationException("LibVLC / MediaPlayer 未就绪。");

            // Stop finishes, or times out, before the renderer is swapped and reattached.
            StopMediaPlayerBlocking(_mediaPlayer);

            // 回收旧渲染器（延迟释放）并替换为全新实例
            ActivateNewRendererForNextPlayback(clearDisplay: true);
            // The fresh renderer is attached to the existing player, replacing the retired
            // renderer as its output.
            _renderer.Attach(_mediaPlayer);
            _renderer.ClearForNewPlay();

            var type = pathOrUri.Contains("://", StringComparison.OrdinalIgnoreCase)
                ? FromType.FromLocation
                : FromType.FromPath;

            EnsurePlayerReadyAfterStop();
            // The Media wrapper is disposed when this method returns, at the end of the using
            // scope.
            using var media = new Media(_libVLC, pathOrUri, type);
            _mediaPlayer.Play(media);
        }
    }

    /// <summary>静态图片扩展名集合（含点前缀，忽略大小写）。</summary>
    private static readonly HashSet<string> StaticImageExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".webp", ".tiff", ".tif", ".ico"
    };

    /// <summary>判断路径/URI 是否为静态图片格式。</summary>
    private static bool IsStaticImagePath(string pathOrUri)
    {
        // Null or blank input counts as not an image and falls through to the player path.
        if (string.IsNullOrWhiteSpace(pathOrUri)) return false;

        string ext;
        // For pack URIs the extension comes from the URI's AbsolutePath, so a query string does
        // not hide it; a URI that fails to parse counts as not an image.
        if (pathOrUri.StartsWith("pack://", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                var uri = new Uri(pathOrUri, UriKind.Absolute);
                ext = Path.GetExtension(uri.AbsolutePath);
                return !string.IsNullOrEmpty(ext) && StaticImageExtensions.Contains(ext);
            }
            catch { return false; }
        }

        // Other strings with a scheme are never treated as images, so remote images are handed to
        // LibVLC.
        if (pathOrUri.Contains("://", StringComparison.OrdinalIgnoreCase))
            return false;

        ext = Path.GetExtension(pathOrUri);
        // Compared case-insensitively against the set, so ".PNG" matches.
        return !string.IsNullOrEmpty(ext) && StaticImageExtensions.Contains(ext);
    }

    /// <summary>替代视频显示静态图像源；调用此方法前会自动停止当前媒体并回收旧渲染器。</summary>
    public void ShowFallbackImage(ImageSource source)
    {
        // A null source returns before the disposed check, so it does not throw even after
        // Dispose.
        if (source is null) return;
        ThrowIfDisposed();
        StopMediaPlayerIfRunning();
        ActivateNewRendererForNextPlayback(clearDisplay: true);
        _showingFallbackImage = true;
        // Fallback images always use UniformToFill whatever VideoStretch says; the flag makes Stop
        // and StopAndRelease clear this image.
        _videoImage.Stretch = Stretch.UniformToFill;
        _videoImage.Source = source;
        _staticImageDisplayed = true;
    }

    /// <summary>替代视频显示静态图像源（路径或 URI）。</summary>
    public void ShowFallbackImage(string pathOrUri)
    {
        // The player is stopped and the renderer rotated before loading; a load failure is only
        // logged, with no event, unlike ShowStaticImage.
        if (string.IsNullOrWhiteSpace(pathOrUri)) return;
        ThrowIfDisposed();
        StopMediaPlayerIfRunning();
        ActivateNewRendererForNextPlayback(clearDisplay: true);
        try
        {
            var bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = new Uri(pathOrUri, UriKind.RelativeOrAbsolute);
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            // Width wins when both limits are set. For example, MaxDecodeWidth 1280 with
            // MaxDecodeHeight 720 sets only DecodePixelWidth 1280, and WPF scales the height to
            // keep the aspect ratio.
            if (MaxDecodeWidth.HasValue)
                bmp.DecodePixelWidth = (int)MaxDecodeWidth.Value;
            else if (MaxDecodeHeight.HasValue)
                bmp.DecodePixelHeight = (int)MaxDecodeHeight.Value;
            bmp.EndInit();
            // OnLoad reads the whole image during EndInit, and Freeze makes the bitmap read-only
            // and usable from other threads.
            bmp.Freeze();
            _showingFallbackImage = true;
            _videoImage.Stretch = Stretch.UniformToFill;
            _videoImage.Source = bmp;
            _staticImageDisplayed = true;
        }
        catch (Exception ex)
        {
            _logger?.Warning($"[VlcMemoryVideoControl] ShowFallbackImage 失败: {pathOrUri}", ex);
        }
    }

    private void ClearFallbackImageStretchMode()
    {
        _showingFallbackImage = false;
        _videoImage.Stretch = _videoStretchSetting;
    }

    /// <summary>
    /// Static images report success through the Playing event and failure through EncounteredError
    /// with the exception message, so callers use the same events as for video.
    /// </summary>
    private void ShowStaticImage(string filePath)
    {
        try
        {
            ClearFallbackImageStretchMode();
            var bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = new Uri(filePath, UriKind.RelativeOrAbsolute);
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            if (MaxDecodeWidth.HasValue)
                bmp.DecodePixelWidth = (int)MaxDecodeWidth.Value;
            else if (MaxDecodeHeight.HasValue)
                bmp.DecodePixelHeight = (int)MaxDecodeHeight.Value;
            bmp.EndInit();
            bmp.Freeze();
            _videoImage.Source = bmp;
            _staticImageDisplayed = true;
            // Raised synchronously on the calling thread, unlike player-driven Playing events.
            SafeRaise(Playing, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            _logger?.Warning($"[VlcMemoryVideoControl] 静态图片加载失败: {filePath}", ex);
            SafeRaise(EncounteredError, new VlcEncounteredErrorEventArgs(ex.Message));
        }
    }

    private void StopMediaPlayerIfRunning()
    {
        if (_mediaPlayer is null) return;
        StopMediaPlayerBlocking(_mediaPlayer);
    }

    /// <summary>以 URI 播放（file://、http 等）；可选媒体选项如 <c>:network-caching=300</c>。</summary>
    public void Play(Uri uri, params string[] mediaOptions)
    {
        // Unlike Play(string), there is no image detection and the error cache is not reset.
        ThrowIfDisposed();
        _staticImageDisplayed = false;
        ClearFallbackImageStretchMode();
        EnsureMediaPlayer();
        ApplyRendererOptions();
        if (_libVLC is null || _mediaPlayer is null) throw new InvalidOperationException("LibVLC / MediaPlayer 未就绪。");

        StopMediaPlayerBlocking(_mediaPlayer);

        // 回收旧渲染器（延迟释放）并替换为全新实例
        ActivateNewRendererForNextPlayback(clearDisplay: true);
        _renderer.Attach(_mediaPlayer);
        _renderer.ClearForNewPlay();

        EnsurePlayerReadyAfterStop();
        using var media = new Media(_libVLC, uri);
        // Options are added before Play so they apply to this media.
        foreach (var option in mediaOptions)
            media.AddOption(option);
        _mediaPlayer.Play(media);
    }

    /// <summary>播放已创建的 <see cref="Media"/>；调用方可在传入前按需附加选项。</summary>
    public void Play(Media media)
    {
        // The caller keeps ownership of the Media; this method does not dispose it.
        ThrowIfDisposed();
        _staticImageDisplayed = false;
        ClearFallbackImageStretchMode();
        EnsureMediaPlayer();
        ApplyRendererOptions();
        if (_libVLC is null || _mediaPlayer is null) throw new InvalidOperationException("LibVLC / MediaPlayer 未就绪。");

        StopMediaPlayerBlocking(_mediaPlayer);

        // 回收旧渲染器（延迟释放）并替换为全新实例
        ActivateNewRendererForNextPlayback(clearDisplay: true);
        _renderer.Attach(_mediaPlayer);
        _renderer.ClearForNewPlay();

        EnsurePlayerReadyAfterStop();
        _mediaPlayer.Play(media);
    }

    public void Stop()
    {
        // A displayed image is cleared and Stopped is raised here directly; in video mode Stopped
        // comes from LibVLC through OnMediaStopped.
        if (_staticImageDisplayed)
        {
            _staticImageDisplayed = false;
            _videoImage.Source = null;
            ClearFallbackImageStretchMode();
            SafeRaise(Stopped, EventArgs.Empty);
        }
        else
        {
            if (_mediaPlayer is null) return;
            // The player and renderer are kept for reuse; only playback stops.
            StopMediaPlayerBlocking(_mediaPlayer);
        }
    }

    /// <summary>仅保留最后一帧 BGRA 内存、丢弃实时解码缓冲；可稍后调用 <see cref="ReleaseVideoMemory"/> 进一步释放最后一帧。</summary>
    public void FinishPlaybackFreezeFirstFrame()
    {
        // Freezing comes first so the stop cannot clear the last frame; the rotation below keeps
        // the display, and the player is not disposed.
        _renderer.FreezeLastDisplayedFrame();
        if (_mediaPlayer is not null)
        {
            StopMediaPlayerBlocking(_mediaPlayer);
        }

        // 回收旧渲染器（延迟释放）并替换为全新实例
        ActivateNewRendererForNextPlayback(clearDisplay: false);
    }

    /// <summary>释放渲染器持有的视频 BGRA 帧及 GPU/WriteableBitmap 图像源。</summary>
    public void ReleaseVideoMemory() => _renderer.ReleaseVideoMemory();

    /// <summary>停止播放并释放视频与媒体播放器；若 <see cref="ReleaseMediaPlayerWhenPlaybackEnds"/> 为 <c>false</c>，常需配合此方法在切换文件前释放内核。静态图片模式下属快速操作。</summary>
    public void StopAndRelease()
    {
        // Image state is cleared first, then any player is torn down in the same order as the
        // error path, then the renderer is rotated synchronously.
        if (_staticImageDisplayed)
        {
            _staticImageDisplayed = false;
            _videoImage.Source = null;
            ClearFallbackImageStretchMode();
            SafeRaise(Stopped, EventArgs.Empty);
        }

        if (_mediaPlayer is not null)
        {
            var player = _mediaPlayer;
            StopMediaPlayerBlocking(player);
            UnhookMediaPlayerEvents();
            try { player.Dispose(); } catch { }
            _mediaPlayer = null;
        }

        // With no player left, retired renderers and the active one are disposed now instead of
        // through the delayed queue.
        SyncRotateActiveRendererAfterFullTeardown(clearDisplay: true);

        ClearFallbackImageStretchMode();
    }

    private void EnsurePlayerReadyAfterStop()
    {
        // Creates a player only when none exists; the new one is attached to the active renderer
        // by EnsureMediaPlayer.
        if (_mediaPlayer is not null) return;
        EnsureMediaPlayer();
        _renderer.ClearForNewPlay();
        if (_libVLC is null || _mediaPlayer is null)
            throw new InvalidOperationException("LibVLC / MediaPlayer 未就绪。");
    }

    /// <summary>Stop 在会回调本控件 <see cref="OnEndReached"/> 的（同步）线程上调用，所以不能用 Task.Wait——WPF Dispatcher 帧不处理时，EndReached
    /// Task 无法完成、调用方也无法返回，表现为「UI 永久无响应 / 闪退」。此处在 UI 线程上泵送 Dispatcher 等 Task 完成，
    /// 从而在库内部接通 Frame.Continue 完成立刻返回，超时后安静放弃，不抛出任何异常。</summary>
    private void StopMediaPlayerBlocking(MediaPlayer player)
    {
        try
        {
            // Stop runs on the thread pool and swallows its own exceptions, so the task always
            // completes without fault.
            var stopTask = Task.Run(() => { try { player.Stop(); } catch { } });
            // For example, StopWaitTimeoutMs of 500 gives a 1000 ms wait; the default gives 25000
            // ms.
            WaitForMediaTaskAllowingUiPumps(stopTask, Math.Max(1000, StopWaitTimeoutMs));
        }
        catch { }
    }

    private void WaitForMediaTaskAllowingUiPumps(Task task, int maxWaitMs)
    {
        // Off the UI thread a plain wait works; on timeout it logs and lets callers continue their
        // cleanup.
        if (!Dispatcher.CheckAccess())
        {
            // 非 UI 线程调用：无 Frame 泵送问题，直接 Wait
            if (!task.Wait(maxWaitMs))
                _logger?.Warning($"[VlcMemoryVideoControl] MediaPlayer.Stop 等待超时 ({maxWaitMs}ms)，继续后续清理");
            else
                task.GetAwaiter().GetResult();
            return;
        }

        // 当前已在 UI 线程（典型：播完后 OnEndReached 通过 Dispatcher.BeginInvoke 已经在 UI 线程上执行 Stop）。
        // 不能再 Task.Wait，否则 WPF 帧不处理 Task continuation/IPC 回调，调用方永远卡死；改用 Dispatcher.PushFrame。
        if (task.IsCompleted)
        {
            // Already finished: return at once without pushing a frame.
            task.GetAwaiter().GetResult();
            return;
        }

        // PushFrame keeps the dispatcher running input, rendering and queued callbacks until
        // frame.Continue becomes false.
        var frame = new DispatcherFrame();
        // 任务完成或等待超时后在线程池上置 frame.Continue = false，使 PushFrame 返回。
        Task.WhenAny(task, Task.Delay(maxWaitMs)).ContinueWith(
            _ => frame.Continue = false,
            CancellationToken.None,
            TaskContinuationOptions.None,
            TaskScheduler.Default);

        // The stopwatch bounds the loop on its own, apart from the continuation that ends the
        // frame.
        var sw = Stopwatch.StartNew();
        while (!task.IsCompleted && sw.ElapsedMilliseconds < maxWaitMs)
            Dispatcher.PushFrame(frame);

        // On timeout no exception is thrown; the player may still be stopping while callers go on
        // to unhook and dispose.
        if (!task.IsCompleted)
        {
            _logger?.Warning($"[VlcMemoryVideoControl] UI 线程上 Stop 等待超时 ({maxWaitMs}ms)，继续后续 Detach/释放");
            return;
        }

        task.GetAwaiter().GetResult();
    }

    /// <summary>释放播放器、媒体及渲染器资源；重复调用为空操作。调用后控件不可再播放。</summary>
    public void Dispose()
    {
        // The flag is set first so UI work already queued by the EndReached or error handlers sees
        // it and returns.
        if (_disposed) return;
        _disposed = true;

        UnhookMediaPlayerEvents();

        if (_mediaPlayer is not null)
        {
            try { StopMediaPlayerBlocking(_mediaPlayer); }
            catch { }

            _mediaPlayer.Dispose();
            _mediaPlayer = null;
        }

        // Retired renderers go first, with their first-frame caches released, then the active
        // renderer, and LibVLC last after everything created from it.
        SyncFlushRetiredRenderersQueue(releaseFirstFrameCaches: true);

        try
        {
            _renderer.ReleaseFirstFrameCachesForControlDispose();
            _renderer.Dispose();
        }
        catch { }
        _libVLC?.Dispose();
        _libVLC = null;

        ClearFallbackImageStretchMode();
        _videoImage.Source = null;

        GC.SuppressFinalize(this);
    }

    /// <summary>本实例是否已被释放（已 <see cref="Dispose"/>）。</summary>
    public bool IsDisposed => _disposed;

    private void ThrowIfDisposed()
    {
        // Guards public entry points; Stop, StopAndRelease and FinishPlaybackFreezeFirstFrame do
        // not call it.
        if (_disposed) throw new ObjectDisposedException(nameof(VlcMemoryVideoControl));
    }

}
