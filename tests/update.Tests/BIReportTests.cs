using Newtonsoft.Json.Linq;
using update.Tools;
using updater.Model;

namespace update.Tests;

public sealed class BIReportTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("update-bi").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    [Fact]
    public void ReportRunsBisvrWithTheFieldsItReads()
    {
        // PostBILog runs "<install>\bisvr.exe"; on this machine that is a file named "install\bisvr.exe"
        // beside the install folder. A script under that name records its arguments.
        string install = Path.Combine(dir, "install");
        Directory.CreateDirectory(install);
        string args = Path.Combine(dir, "args.txt");
        string bisvr = install + "\\bisvr.exe";
        File.WriteAllText(bisvr, $"#!/bin/sh\nprintf '%s\\n' \"$@\" > '{args}'\n");
        File.SetUnixFileMode(bisvr, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        LogHelper.PostBILog(new BIUpdateInfo("增量更新", "更新失败", "下载失败"), install);

        var lines = File.ReadAllLines(args);
        Assert.Equal(new[] { "-e", "app_update", "-p" }, lines.Take(3));
        Assert.Equal(new[] { "-d", "1" }, lines.Skip(4));
        // The keys bisvr's app_update event reads (002_bisvr/src/Program.cs).
        var json = JObject.Parse(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(lines[3])));
        Assert.Equal("增量更新", (string)json["update_type"]);
        Assert.Equal("更新失败", (string)json["update_status"]);
        Assert.Equal("下载失败", (string)json["failed_reason"]);
    }
}
