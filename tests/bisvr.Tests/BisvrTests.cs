/*
 * Each test gets its own temporary folder, an empty api.json data file and a server that records
 * posted bodies under "bilog" in that file. Run launches the program through dotnet, points it at
 * the server with OP_API_URL, and returns the exit code with stdout and stderr joined. Results are
 * read back from the data file and from the single file in the logs folder.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using ApiServer;
using Microsoft.AspNetCore.Builder;

/// Runs bisvr.dll as a process against the API stand-in on a free 127.0.0.1 port.
public class BisvrTests : IAsyncLifetime
{
    private readonly string _dir = Directory.CreateTempSubdirectory("bisvr").FullName;
    private WebApplication _api;
    private string DataFile => Path.Combine(_dir, "api.json");
    private JsonNode Bilog => JsonNode.Parse(File.ReadAllText(DataFile))["bilog"];

    public async Task InitializeAsync()
    {
        File.WriteAllText(DataFile, "{}");
        // Port 0 lets the system choose a free port; the real address is read from Urls after
        // StartAsync.
        _api = ApiStandIn.Create(["--urls", "http://127.0.0.1:0", "--data", DataFile]);
        await _api.StartAsync();
    }

    public async Task DisposeAsync() => await _api.DisposeAsync();

    private (int code, string output) Run(params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = _dir, RedirectStandardOutput = true, RedirectStandardError = true };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "bisvr.dll"));
        args.ToList().ForEach(psi.ArgumentList.Add);
        psi.Environment["OP_API_URL"] = _api.Urls.First();
        // HOME and XDG_DATA_HOME point at the test folder, which is where Log expects the logs
        // folder.
        psi.Environment["HOME"] = psi.Environment["XDG_DATA_HOME"] = _dir;
        using var p = Process.Start(psi);
        // Stderr is read asynchronously while stdout is read to the end, so neither pipe can fill
        // up and block the child.
        var error = p.StandardError.ReadToEndAsync();
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        // The byte cast turns an exit code of 255 into -1, the value the failure tests expect.
        return ((sbyte)p.ExitCode, output + error.Result);
    }

    private static string Base64(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

    private string Log() => File.ReadAllText(Directory.GetFiles(Path.Combine(_dir, "logs")).Single());

    private const string Inner = """{"events":[{"opevent":"page_view","page":"home"}]}""";
    /// <summary>
    /// The payload is base64 of a JSON object whose JsonConetnt field holds the inner events JSON
    /// as a string.
    /// </summary>
    private static readonly string Content = Base64(new JsonObject { ["LogEvent"] = 1, ["JsonConetnt"] = Inner }.ToJsonString());

    [Fact]
    public void ContentPostsTheInnerJson()
    {
        Assert.Equal(0, Run("-c", Content).code);
        Assert.True(JsonNode.DeepEquals(JsonNode.Parse(Inner), Bilog.AsArray().Single()));
    }

    [Fact]
    public async Task ContentWithTheServerStoppedTriesTwiceAndFails()
    {
        await _api.StopAsync();

        Assert.Equal(-1, Run("-c", Content).code);
        // With the server stopped, exactly two "send failed" lines are expected before the program
        // exits with -1.
        Assert.Equal(2, Regex.Count(Log(), "send failed"));
    }

    [Fact]
    public void AppUpdatePostsTheEventWithoutAFailedReason()
    {
        var p = Base64("""{"update_type":"增量更新","update_status":"更新成功"}""");

        Assert.Equal(0, Run("-e", "app_update", "-p", p, "-d", "1").code);
        var evt = Bilog[0]["events"][0];
        Assert.Equal(("app_update", "增量更新", "更新成功", ""),
            ((string)evt["opevent"], (string)evt["update_type"], (string)evt["update_status"], (string)evt["failed_reason"]));
    }

    [Fact]
    public void LogLevelWritesTheDailyLogFromThatLevel()
    {
        // Level 2 should keep info lines and leave out debug lines. The file name uses the local
        // date.
        Assert.Equal(0, Run("-e", "other", "-d", "2").code);
        var file = Directory.GetFiles(Path.Combine(_dir, "logs")).Single();
        Assert.Equal($"log-{DateTime.Now:yyyyMMdd}.log", Path.GetFileName(file));
        Assert.Contains("[INF] bisvr event->other", Log());
        Assert.DoesNotContain("[DBG]", Log());
    }

    [Fact]
    public void ABadOptionPrintsItsErrorTag()
    {
        var (code, output) = Run("--bogus");
        Assert.Equal(-1, code);
        Assert.Contains("UnknownOptionError", output);
    }
}
