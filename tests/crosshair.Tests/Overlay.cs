using System.Diagnostics;
using System.Reflection;
using System.Text.Json;

namespace crosshair.Tests;

/// <summary>
/// One run of the README start command: its own Xvfb screen, a config file in a folder of its own, and
/// crosshair.exe under Mono started from another folder.
/// </summary>
sealed class Overlay : IDisposable
{
    public const int Width = 320, Height = 240;
    /// <summary>The listed process's image name, one per test run, so that another run's game is not followed.</summary>
    static readonly string Game = $"game{Environment.ProcessId}.exe";
    static readonly string Exe = typeof(Overlay).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "CrosshairExe").Value;

    readonly Process xvfb;
    readonly List<Process> games = new();
    readonly string dir = Directory.CreateTempSubdirectory("crosshair").FullName;
    public readonly string Display, ConfigFile;
    public readonly Process Program;
    readonly System.Text.StringBuilder output = new();

    public static Dictionary<string, object> Config(string colour = "#ff0000") => new()
    {
        ["crosshairColor"] = colour, ["isEnable"] = true, ["crosshairThickness"] = 4, ["crosshairGap"] = 10,
        ["crosshairLength"] = 30, ["showCrosshair"] = true, ["showDot"] = true, ["showOutSideEllips"] = true,
        ["dotSize"] = 8, ["outSideEllipsSize"] = 120, ["outSideEllipsThickness"] = 4, ["processList"] = new[] { Game },
    };

    public Overlay(object config, string pipe = null, bool withConfig = true)
    {
        // -noreset: a screenshot's disconnect would otherwise reset the server while the overlay connects.
        xvfb = Start("Xvfb", $"-displayfd 1 -screen 0 {Width}x{Height}x24 -nolisten tcp -noreset", redirect: true, log: true);
        xvfb.ErrorDataReceived += Log;
        xvfb.BeginErrorReadLine();
        Display = ":" + xvfb.StandardOutput.ReadLine();
        ConfigFile = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "cfg")).FullName, "crosshair.json");
        WriteConfig(config);
        var args = (withConfig ? $"-c {ConfigFile}" : "") + (pipe == null ? "" : $" -p {pipe}");
        Program = Start("mono", $"--debug {Exe} {args}", redirect: true, log: true);
        Program.OutputDataReceived += Log;
        Program.ErrorDataReceived += Log;
        Program.BeginOutputReadLine();
        Program.BeginErrorReadLine();
    }

    void Log(object sender, DataReceivedEventArgs e)
    {
        lock (output) output.AppendLine(e.Data);
    }

    public string Output { get { lock (output) return output.ToString(); } }

    public void WriteConfig(object config) => File.WriteAllText(ConfigFile, JsonSerializer.Serialize(config));

    /// <summary>
    /// Starts a process whose image file is the name the config lists.
    /// </summary>
    public Process StartGame()
    {
        var path = Path.Combine(dir, Game);
        File.Copy("/bin/sleep", path, true);
        var game = Start(path, "60");
        games.Add(game);
        return game;
    }

    Process Start(string file, string args, bool redirect = false, bool log = false)
    {
        var info = new ProcessStartInfo(file, args) { RedirectStandardOutput = redirect, RedirectStandardError = log, WorkingDirectory = dir };
        info.Environment["DISPLAY"] = Display ?? "";
        return Process.Start(info);
    }

    /// <summary>
    /// The whole screen as RGB bytes.
    /// </summary>
    public byte[] Screenshot()
    {
        var import = Start("import", $"-display {Display} -window root -depth 8 rgb:-", redirect: true);
        using var buffer = new MemoryStream();
        import.StandardOutput.BaseStream.CopyTo(buffer);
        import.WaitForExit();
        return buffer.ToArray();
    }

    public static string Pixel(byte[] screen, int x, int y)
    {
        int i = (y * Width + x) * 3;
        return $"#{screen[i]:x2}{screen[i + 1]:x2}{screen[i + 2]:x2}";
    }

    /// <summary>
    /// Takes screenshots until one passes, or the time is up; returns how long that took.
    /// </summary>
    public TimeSpan WaitForScreen(Func<byte[], bool> check, int milliseconds = 20000)
    {
        var clock = Stopwatch.StartNew();
        while (!check(Screenshot()))
        {
            Assert.True(clock.ElapsedMilliseconds < milliseconds, "the screen never showed what was expected; the overlay said:\n" + Output);
            Thread.Sleep(50);
        }
        return clock.Elapsed;
    }

    public void Dispose()
    {
        foreach (var p in games.Append(Program).Append(xvfb))
        {
            if (!p.HasExited)
            {
                p.Kill();
            }
            p.WaitForExit();
        }
        Directory.Delete(dir, true);
    }
}
