using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace LibVlcSharp.Wpf.MemoryView;

/// <summary>
/// LibVLC 内存渲染内核：以 RV32（BGRA）格式解码到本机内存（按最大解码尺寸缩小），复制为托管帧，
/// 以不超过 <see cref="MaxDisplayFps"/> 的频率写入 <see cref="WriteableBitmap"/> 并显示在目标 <see cref="Image"/> 上。
/// 每个实例只服务一次播放；控件切换时换新实例，旧实例延迟 <see cref="Dispose"/>。
/// 除 LibVLC 回调外，各公共方法都在 UI 线程调用（<see cref="Dispose"/> 可在任意线程）。
/// </summary>
internal partial class VlcMemoryVideoRenderer : IDisposable
{
    private static readonly byte[] ChromaRv32 = { (byte)'R', (byte)'V', (byte)'3', (byte)'2' };

    // The renderer that last claimed each Image: a retired renderer whose frame is still queued on
    // the dispatcher must not put it back after its successor cleared the display.
    private static readonly ConditionalWeakTable<Image, VlcMemoryVideoRenderer> ActiveRenderers = new();

    private readonly Image _target;
    private readonly object _sync = new();
    private IVlcLog? _logger;
    private MediaPlayer? _player;

    // Decode side, written on LibVLC threads; guarded by _sync.
    private nint _decodeAllocation;
    private nint _decodeBuffer;
    private long _decodeBufferSize;
    private bool _videoOutputOpen;
    private int _decodeWidth;
    private int _decodeHeight;
    private int _decodePitch;
    private long _lastShownTimestamp;

    // Latest displayed frame as tight BGRA rows, handed from the LibVLC thread to the UI thread.
    private byte[]? _frame;
    private int _frameWidth;
    private int _frameHeight;
    private int _renderQueued;

    // UI side.
    private WriteableBitmap? _bitmap;
    private MemoryStream? _firstFrameJpeg;
    private volatile bool _frozen;
    private volatile bool _disposed;

    public VlcMemoryVideoRenderer(Image target)
    {
        _target = target;
    }

    /// <summary>为 <c>true</c> 时把每次播放显示的第一帧编码为 JPEG 保留，定格时显示该帧。</summary>
    public bool HoldFirstFrameAsJpeg { get; set; }

    /// <summary>首帧 JPEG 质量（1–100）。</summary>
    public int FirstFrameJpegQuality { get; set; } = 85;

    /// <summary>为 <c>true</c> 时解码缓冲的行宽与行数恰好等于画面，不做 32 对齐。</summary>
    public bool TightVideoBufferSize { get; set; }

    public uint? MaxDecodeWidth { get; set; }

    public uint? MaxDecodeHeight { get; set; }

    /// <summary>最大显示帧率；0 或负数表示不限制。</summary>
    public double MaxDisplayFps { get; set; }

    public void SetLogger(IVlcLog? logger) => _logger = logger;

    /// <summary>把本实例设为播放器的格式与帧回调，取代之前挂在该播放器上的渲染器。</summary>
    public void Attach(MediaPlayer? player)
    {
        ActiveRenderers.AddOrUpdate(_target, this);
        // Null when an end or error teardown pumped during Play's Stop disposed the player; Play then
        // creates a new one, which EnsureMediaPlayer attaches.
        if (player is null) return;
        _player = player;
        player.SetVideoFormatCallbacks(OnVideoFormat, OnVideoCleanup);
        player.SetVideoCallbacks(OnVideoLock, null, OnVideoDisplay);
    }

    /// <summary>为新一次播放复位：清空画面、丢弃上一帧与首帧缓存、重新开始节流计时。</summary>
    public void ClearForNewPlay()
    {
        ActiveRenderers.AddOrUpdate(_target, this);
        _frozen = false;
        lock (_sync)
        {
            _frame = null;
            _lastShownTimestamp = 0;
        }
        _bitmap = null;
        // The display is cleared below, so the held first frame is no longer shown; the new play
        // captures its own.
        ReleaseFirstFrameCachesForControlDispose();
        _target.Source = null;
    }

    /// <summary>
    /// 定格：之后到达的帧不再显示。保留了首帧 JPEG 时显示首帧，否则把当前位图冻结为最后一帧；
    /// 实时帧缓冲随即丢弃，解码缓冲在 LibVLC 关闭视频输出时释放。
    /// </summary>
    public void FreezeLastDisplayedFrame()
    {
        _frozen = true;
        if (IsActive())
        {
            if (HoldFirstFrameAsJpeg && _firstFrameJpeg is not null)
            {
                // No cache: the frame is decoded from the held JPEG bytes when drawn, so the stream
                // stays open until the control is disposed.
                _firstFrameJpeg.Position = 0;
                _target.Source = BitmapFrame.Create(_firstFrameJpeg, BitmapCreateOptions.None, BitmapCacheOption.None);
            }
            else if (_bitmap is not null)
            {
                _bitmap.Freeze();
                _target.Source = _bitmap;
            }
        }
        lock (_sync) _frame = null;
        _bitmap = null;
    }

    /// <summary>释放 BGRA 帧与位图；画面上的视频帧（含前任留下的定格帧）一并移除，静态图片不动。</summary>
    public void ReleaseVideoMemory()
    {
        lock (_sync)
        {
            _frame = null;
            if (!_videoOutputOpen)
                FreeDecodeBuffer();
        }
        _bitmap = null;
        if (_target.Source is WriteableBitmap or BitmapFrame)
            _target.Source = null;
    }

    /// <summary>释放首帧 JPEG；它在普通 <see cref="Dispose"/> 后仍可能作为定格画面显示，故除新一次播放复位外只在控件释放时调用。</summary>
    public void ReleaseFirstFrameCachesForControlDispose()
    {
        _firstFrameJpeg?.Dispose();
        _firstFrameJpeg = null;
    }

    public void Dispose()
    {
        _disposed = true;
        lock (_sync)
        {
            _frame = null;
            // While LibVLC's video output is open it may still write into the buffer; the cleanup
            // callback frees it then.
            if (!_videoOutputOpen)
                FreeDecodeBuffer();
            _bitmap = null;
        }
        if (ActiveRenderers.TryGetValue(_target, out var active) && ReferenceEquals(active, this))
            ActiveRenderers.Remove(_target);
    }

    private bool IsActive() => ActiveRenderers.TryGetValue(_target, out var active) && ReferenceEquals(active, this);

    // ── LibVLC callbacks (decoder / video output threads) ─────────────

    private uint OnVideoFormat(ref nint opaque, nint chroma, ref uint width, ref uint height, ref uint pitches, ref uint lines)
    {
        try
        {
            uint mediaWidth = 0, mediaHeight = 0;
            _player?.Size(0, ref mediaWidth, ref mediaHeight);
            var layout = ComputeFrameLayout(width, height, mediaWidth, mediaHeight, MaxDecodeWidth, MaxDecodeHeight, TightVideoBufferSize);
            Marshal.Copy(ChromaRv32, 0, chroma, ChromaRv32.Length);
            width = layout.Width;
            height = layout.Height;
            pitches = layout.Pitch;
            lines = layout.Lines;

            lock (_sync)
            {
                // The callback can fire several times in one play as the decoder settles on a
                // size: a large enough buffer is kept, a smaller one replaced.
                var size = (long)layout.Pitch * layout.Lines;
                if (_decodeBuffer != 0 && _decodeBufferSize < size)
                    FreeDecodeBuffer();
                if (_decodeBuffer == 0)
                {
                    // LibVLC wants planes aligned on 32 bytes.
                    _decodeAllocation = Marshal.AllocHGlobal((nint)(size + 31));
                    _decodeBuffer = (nint)(((long)_decodeAllocation + 31) & ~31L);
                    _decodeBufferSize = size;
                }
                _decodeWidth = (int)layout.Width;
                _decodeHeight = (int)layout.Height;
                _decodePitch = (int)layout.Pitch;
                _videoOutputOpen = true;
            }
            return 1;
        }
        catch (Exception ex)
        {
            _logger?.Warning("[VlcMemoryVideoRenderer] 视频格式协商失败", ex);
            return 0;
        }
    }

    private void OnVideoCleanup(ref nint opaque)
    {
        lock (_sync)
        {
            _videoOutputOpen = false;
            FreeDecodeBuffer();
        }
    }

    private nint OnVideoLock(nint opaque, nint planes)
    {
        // One buffer serves every picture; Display copies it out before the next one is decoded.
        var buffer = _decodeBuffer;
        Marshal.WriteIntPtr(planes, buffer);
        return buffer;
    }

    private void OnVideoDisplay(nint opaque, nint picture)
    {
        if (_disposed || _frozen) return;
        try
        {
            var now = Stopwatch.GetTimestamp();
            lock (_sync)
            {
                // A picture from a predecessor's buffer can still arrive after this renderer took
                // over the player.
                if (picture == 0 || picture != _decodeBuffer) return;
                if (!IsDueForDisplay(now, ref _lastShownTimestamp, MaxDisplayFps, Stopwatch.Frequency)) return;

                var stride = _decodeWidth * 4;
                var size = stride * _decodeHeight;
                if (_frame is null || _frame.Length != size)
                    _frame = new byte[size];
                if (_decodePitch == stride)
                    Marshal.Copy(picture, _frame, 0, size);
                else
                    for (var y = 0; y < _decodeHeight; y++)
                        Marshal.Copy(picture + y * _decodePitch, _frame, y * stride, stride);
                _frameWidth = _decodeWidth;
                _frameHeight = _decodeHeight;
            }

            // Frames arriving while one waits for the UI thread replace its pixels instead of
            // queueing more work.
            if (Interlocked.Exchange(ref _renderQueued, 1) == 0)
                _target.Dispatcher.BeginInvoke(ShowLatestFrame, DispatcherPriority.Render);
        }
        catch (Exception ex)
        {
            _logger?.Warning("[VlcMemoryVideoRenderer] 复制视频帧失败", ex);
        }
    }

    // ── UI thread ──────────────────────────────────────────────

    private void ShowLatestFrame()
    {
        Interlocked.Exchange(ref _renderQueued, 0);
        if (_disposed || _frozen || !IsActive()) return;
        try
        {
            WriteableBitmap bitmap;
            lock (_sync)
            {
                if (_frame is null) return;
                bitmap = _bitmap;
                // Bgr32 ignores the fourth byte, which LibVLC does not promise to fill as alpha.
                if (bitmap is null || bitmap.PixelWidth != _frameWidth || bitmap.PixelHeight != _frameHeight)
                    _bitmap = bitmap = new WriteableBitmap(_frameWidth, _frameHeight, 96, 96, PixelFormats.Bgr32, null);
                bitmap.WritePixels(new Int32Rect(0, 0, _frameWidth, _frameHeight), _frame, _frameWidth * 4, 0);
            }
            if (!ReferenceEquals(_target.Source, bitmap))
                _target.Source = bitmap;

            if (HoldFirstFrameAsJpeg && _firstFrameJpeg is null)
            {
                var encoder = new JpegBitmapEncoder { QualityLevel = Math.Clamp(FirstFrameJpegQuality, 1, 100) };
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                var jpeg = new MemoryStream();
                encoder.Save(jpeg);
                _firstFrameJpeg = jpeg;
            }
        }
        catch (Exception ex)
        {
            _logger?.Warning("[VlcMemoryVideoRenderer] 显示视频帧失败", ex);
        }
    }

    // Callers hold _sync.
    private void FreeDecodeBuffer()
    {
        if (_decodeAllocation != 0)
            Marshal.FreeHGlobal(_decodeAllocation);
        _decodeAllocation = 0;
        _decodeBuffer = 0;
        _decodeBufferSize = 0;
    }
}
