namespace LibVlcSharp.Wpf.MemoryView.Tests;

public class RendererLayoutTests
{
    [Fact]
    public void DecodeSizeIsScaledDownToTheLimitsKeepingAspect()
    {
        // Width is the binding limit; padded rows and lines are rounded up to 32.
        Assert.Equal((1280u, 720u, 5120u, 736u), VlcMemoryVideoRenderer.ComputeFrameLayout(1920, 1080, 0, 0, 1280, null, tight: false));
        // Height binds harder than width; a tight buffer has exact pitches.
        Assert.Equal((853u, 480u, 3412u, 480u), VlcMemoryVideoRenderer.ComputeFrameLayout(1920, 1080, 0, 0, 1280, 480, tight: true));
        // A source smaller than the limits is never scaled up.
        Assert.Equal((640u, 360u, 2560u, 360u), VlcMemoryVideoRenderer.ComputeFrameLayout(640, 360, 0, 0, 1280, 720, tight: true));
    }

    [Fact]
    public void DecoderPaddingIsLeftOutSoThePictureIsNotStretched()
    {
        // 640x360 H.264 comes as 640x386 (386x640 when rotated); 322x242 as 336x258.
        Assert.Equal((640u, 360u, 2560u, 384u), VlcMemoryVideoRenderer.ComputeFrameLayout(640, 386, 640, 360, null, null, tight: false));
        Assert.Equal((360u, 640u, 1440u, 640u), VlcMemoryVideoRenderer.ComputeFrameLayout(386, 640, 640, 360, null, null, tight: true));
        Assert.Equal((161u, 121u, 644u, 121u), VlcMemoryVideoRenderer.ComputeFrameLayout(336, 258, 322, 242, 161, null, tight: true));
        // A media size that does not fit inside (another track's) leaves the given size.
        Assert.Equal((320u, 240u, 1280u, 240u), VlcMemoryVideoRenderer.ComputeFrameLayout(320, 240, 1280, 720, null, null, tight: true));
    }

    [Fact]
    public void DisplayIsPacedToMaxDisplayFps()
    {
        const long second = 1000;
        // 25 fps: a frame 30 ms after the last shown one is dropped, one 40 ms after is shown.
        Assert.False(VlcMemoryVideoRenderer.IsDueForDisplay(1030, 1000, 25, second));
        Assert.True(VlcMemoryVideoRenderer.IsDueForDisplay(1040, 1000, 25, second));
        // The first frame of a play is always shown; 0 means no limit.
        Assert.True(VlcMemoryVideoRenderer.IsDueForDisplay(1001, 0, 25, second));
        Assert.True(VlcMemoryVideoRenderer.IsDueForDisplay(1001, 1000, 0, second));
    }
}
