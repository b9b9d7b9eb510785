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
        const long second = 1_000_000;
        // Frames that arrive a little early or late: ten seconds of a 30 fps source are shown at about 30 fps under a
        // cap of 30, and a 60 fps source at no more than 25 under a cap of 25.
        Assert.InRange(Shown(30, 30), 295, 300);
        Assert.InRange(Shown(60, 25), 245, 251);
        // 0 means no limit.
        Assert.Equal(600, Shown(60, 0));

        static int Shown(int sourceFps, double maxFps)
        {
            long lastShown = 0;
            var shown = 0;
            for (var k = 0; k < sourceFps * 10; k++)
                if (VlcMemoryVideoRenderer.IsDueForDisplay(second + k * second / sourceFps + (k * 7 % 5 - 2) * 2_000, ref lastShown, maxFps, second))
                    shown++;
            return shown;
        }
    }
}
