/*
 * Checks that WriteErrorLog, called synchronously, writes a file named by today's yyMMdd date into
 * the given error folder, tagged with the level and message.
 */
using update.Tools;

namespace update.Tests;

public sealed class LogHelperTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("update-log").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    [Fact]
    public void StaticErrorLogWritesTheDatedFileInTheErrorFolder()
    {
        // EntryPoint passes its error folder, ending with a separator.
        var errorFolder = Path.Combine(dir, "updater_error") + Path.DirectorySeparatorChar;

        // asyn: false makes the write finish before the call returns, so the file can be read at
        // once.
        LogHelper.WriteErrorLog(new Exception("not found install path"), LogLevel.Error, 1024 * 1024 * 5, true, "nk", errorFolder, asyn: false);

        var log = Path.Combine(errorFolder, DateTime.Now.ToString("yyMMdd") + ".log");
        Assert.Contains("[Error]msg:not found install path", File.ReadAllText(log));
    }
}
