using update.Tools;

namespace update.Tests;

public sealed class LogHelperTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("update-log").FullName;
    private readonly string cwd = Directory.GetCurrentDirectory();

    public void Dispose()
    {
        Directory.SetCurrentDirectory(cwd);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void StaticErrorLogWithoutAPathWritesTheDatedFile()
    {
        Directory.SetCurrentDirectory(dir);

        LogHelper.WriteErrorLog(new Exception("no error path"), asyn: false);

        var log = Assert.Single(Directory.GetFiles(dir, "*.log"));
        Assert.Contains("[Error]msg:no error path", File.ReadAllText(log));
    }
}
