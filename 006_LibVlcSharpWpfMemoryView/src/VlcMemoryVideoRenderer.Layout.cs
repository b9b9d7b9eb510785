using System;

namespace LibVlcSharp.Wpf.MemoryView;

// The part of the renderer that needs no WPF: the picture layout asked of LibVLC and the display pacing.
internal partial class VlcMemoryVideoRenderer
{
    /// <summary>
    /// 按比例把源尺寸缩小到最大解码尺寸以内（从不放大），并给出 RV32 每行字节数与行数。
    /// 紧凑模式下行宽与行数恰好等于画面；否则行宽按 32 字节、行数按 32 对齐。
    /// </summary>
    internal static (uint Width, uint Height, uint Pitch, uint Lines) ComputeFrameLayout(
        uint width, uint height, uint mediaWidth, uint mediaHeight, uint? maxWidth, uint? maxHeight, bool tight)
    {
        // LibVLC 3 passes the decoder's padded size (640x386 for a 640x360 H.264 video) and stretches the
        // picture to whatever is asked; the media's own size, turned like the given one for a rotated
        // video, is asked for instead when it fits inside. 0 means the media's size is not known.
        if (mediaWidth > width || mediaHeight > height)
            (mediaWidth, mediaHeight) = (mediaHeight, mediaWidth);
        if (mediaWidth > 0 && mediaHeight > 0 && mediaWidth <= width && mediaHeight <= height)
            (width, height) = (mediaWidth, mediaHeight);

        var scale = 1.0;
        if (maxWidth is > 0 && width > maxWidth.Value)
            scale = Math.Min(scale, (double)maxWidth.Value / width);
        if (maxHeight is > 0 && height > maxHeight.Value)
            scale = Math.Min(scale, (double)maxHeight.Value / height);

        var w = Math.Max(1u, (uint)Math.Round(width * scale));
        var h = Math.Max(1u, (uint)Math.Round(height * scale));
        var pitch = w * 4;
        var lines = h;
        if (!tight)
        {
            // Padding leaves room for decoders and converters that write whole 32-byte blocks.
            pitch = (pitch + 31) / 32 * 32;
            lines = (lines + 31) / 32 * 32;
        }
        return (w, h, pitch, lines);
    }

    /// <summary>
    /// <see cref="MaxDisplayFps"/> 节流：距上一帧的显示时刻不足一帧间隔的帧不显示；0 或负数不限制。
    /// 显示时刻每显示一帧前进一个间隔（帧晚到不会推迟下一帧），落后超过一个间隔时从当前时刻前一个间隔重新开始。
    /// </summary>
    internal static bool IsDueForDisplay(long now, ref long lastShown, double maxFps, long ticksPerSecond)
    {
        var interval = maxFps <= 0 ? 0 : (long)(ticksPerSecond / maxFps);
        if (lastShown != 0 && now - lastShown < interval) return false;
        lastShown = lastShown == 0 ? now : Math.Max(lastShown + interval, now - interval);
        return true;
    }
}
