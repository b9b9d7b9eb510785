/*
 * Each test starts an Overlay, which gives it its own 320 by 240 Xvfb screen, a config file and
 * the program running under Mono. Most tests then start a copy of sleep under the image name the
 * config lists, and poll screenshots until the expected colours appear. Pixels are compared as
 * lowercase "#rrggbb" strings. Pipe tests create the named pipe server first, pass its name, wait
 * for the program to connect, and send it length-prefixed JSON.
 */
using System.IO.Pipes;
using System.Text;

namespace crosshair.Tests;

public class CrosshairTests
{
    /// <summary>
    /// The centre of the screen is (160, 120), where the crosshair appears when no offset is set.
    /// </summary>
    const int CX = Overlay.Width / 2, CY = Overlay.Height / 2;

    static bool Shows(byte[] s, string colour, int x = CX, int y = CY) => Overlay.Pixel(s, x, y) == colour;

    static bool Contains(byte[] s, string colour)
    {
        for (int y = 0; y < Overlay.Height; y++)
            for (int x = 0; x < Overlay.Width; x++)
                if (Overlay.Pixel(s, x, y) == colour) return true;
        return false;
    }

    /// <summary>
    /// Waits up to 10 s and returns false if the program is still running.
    /// </summary>
    static bool Exits(Overlay o) => o.Program.WaitForExit(10000);

    [Fact]
    public void StartCommandOpensTheOverlayWindow()
    {
        using var o = new Overlay(Overlay.Config());
        var clock = System.Diagnostics.Stopwatch.StartNew();
        string found = "";
        while (!found.Contains("\"Form1\"") && clock.ElapsedMilliseconds < 10000)
        {
            // Polls the window tree every 100 ms, for up to 10 s, until a window named "Form1"
            // appears.
            var xwininfo = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xwininfo", $"-display {o.Display} -root -tree") { RedirectStandardOutput = true });
            found = xwininfo.StandardOutput.ReadToEnd();
            Thread.Sleep(100);
        }
        Assert.Contains("\"Form1\"", found);
        Assert.False(o.Program.HasExited, o.Output);
    }

    [Fact]
    public void ListedProcessIsFollowedAndTheCrosshairDrawnFromTheConfig()
    {
        using var o = new Overlay(Overlay.Config());
        o.StartGame();
        o.WaitForScreen(s => Shows(s, "#ff0000"));
        var screen = o.Screenshot();
        // With gap 10 and length 30, each arm runs from 10 to 40 px off centre, so 25 px out lies
        // on it. The 120 px ring has radius 60, so 58 px to the left lies within its 4 px line.
        Assert.True(Shows(screen, "#ff0000", CX + 10 + 15, CY), "right arm of the cross");
        Assert.True(Shows(screen, "#ff0000", CX, CY - 10 - 15), "upper arm of the cross");
        Assert.True(Shows(screen, "#ff0000", CX - 60 + 2, CY), "left side of the ring");
        // 7 px to the right lies past the 8 px dot's 4 px radius and before the gap of 10.
        Assert.False(Shows(screen, "#ff0000", CX + 7, CY), "gap between dot and arm");
    }

    [Fact]
    public void EditingTheConfigChangesTheDrawingWithinASecond()
    {
        using var o = new Overlay(Overlay.Config());
        o.StartGame();
        o.WaitForScreen(s => Shows(s, "#ff0000"));
        o.WriteConfig(Overlay.Config("#0000ff"));
        var took = o.WaitForScreen(s => Shows(s, "#0000ff"));
        // The watcher reloads at once; the 1 s timer alone could take up to a second.
        Assert.True(took < TimeSpan.FromMilliseconds(600), $"took {took}");
    }

    [Fact]
    public void ARunningProcessListedByAConfigSaveIsFollowed()
    {
        var config = Overlay.Config();
        // The game starts while the config lists only other.exe. After 1.5 s the config is
        // rewritten to list the game, so the program must pick up a process that is already
        // running.
        config["processList"] = new[] { "other.exe" };
        using var o = new Overlay(config);
        o.StartGame();
        Thread.Sleep(1500);
        o.WriteConfig(Overlay.Config());
        o.WaitForScreen(s => Shows(s, "#ff0000"));
    }

    [Fact]
    public void EndingTheListedProcessStopsTheDrawing()
    {
        using var o = new Overlay(Overlay.Config());
        var game = o.StartGame();
        // Other processes come and go meanwhile, as on a busy machine.
        var others = System.Diagnostics.Process.Start("sh", "-c \"while :; do /bin/true; done\"");
        try
        {
            o.WaitForScreen(s => Shows(s, "#ff0000"));
            game.Kill();
            game.WaitForExit();
            // This check scans the whole screen, so red left anywhere fails it.
            o.WaitForScreen(s => !Contains(s, "#ff0000"));
        }
        finally
        {
            others.Kill();
        }
    }

    [Fact]
    public void DisabledConfigFollowsTheProcessButDrawsNothing()
    {
        var config = Overlay.Config();
        config["isEnable"] = false;
        using var o = new Overlay(config);
        o.StartGame();
        // The overlay comes over the followed window, its background covering the black screen.
        o.WaitForScreen(s => !Shows(s, "#000000"));
        // The extra half second gives the overlay time to draw before red is ruled out.
        Thread.Sleep(500);
        Assert.False(Contains(o.Screenshot(), "#ff0000"));
    }

    [Fact]
    public void OffsetMovesTheOverlay()
    {
        var config = Overlay.Config();
        // A negative Y moves the crosshair up, so its centre shifts to (200, 100) and the
        // unshifted centre must not be red.
        config["offsetX"] = 40;
        config["offsetY"] = -20;
        using var o = new Overlay(config);
        o.StartGame();
        o.WaitForScreen(s => Shows(s, "#ff0000", CX + 40, CY - 20));
        Assert.False(Shows(o.Screenshot(), "#ff0000"));
    }

    static void Send(NamedPipeServerStream server, string json)
    {
        var body = Encoding.UTF8.GetBytes(json);
        // Each message is a 4-byte length, in BitConverter's byte order, followed by the UTF-8
        // body.
        server.Write(BitConverter.GetBytes(body.Length));
        server.Write(body);
        server.Flush();
    }

    [Fact]
    public void PipeExitMessageEndsTheProgram()
    {
        var name = "crosshair-test-" + Guid.NewGuid().ToString("N");
        using var server = new NamedPipeServerStream(name);
        using var o = new Overlay(Overlay.Config(), name);
        // Blocks until the program opens its end of the pipe.
        server.WaitForConnection();
        // A listed game has run and ended before the exit message comes.
        var game = o.StartGame();
        o.WaitForScreen(s => Shows(s, "#ff0000"));
        game.Kill();
        game.WaitForExit();
        o.WaitForScreen(s => !Contains(s, "#ff0000"));
        // A change message alone must not end the program.
        Send(server, "{\"status\":\"change\"}");
        Thread.Sleep(500);
        Assert.False(o.Program.HasExited, o.Output);
        Send(server, "{\"status\":\"exit\"}");
        Assert.True(Exits(o));
    }

    [Fact]
    public void ClosingThePipeEndsTheProgram()
    {
        var name = "crosshair-test-" + Guid.NewGuid().ToString("N");
        var server = new NamedPipeServerStream(name);
        using var o = new Overlay(Overlay.Config(), name);
        server.WaitForConnection();
        // Closing the server end is the only event here, and the program should still exit within
        // 10 s.
        server.Dispose();
        Assert.True(Exits(o));
    }

    [Fact]
    public void PipeWithoutConfigExitsWithoutWindow()
    {
        // No pipe server exists and no config is passed, and the program must still exit with code
        // 0.
        using var o = new Overlay(Overlay.Config(), "crosshair-test-none", withConfig: false);
        Assert.True(Exits(o));
        Assert.Equal(0, o.Program.ExitCode);
    }
}
