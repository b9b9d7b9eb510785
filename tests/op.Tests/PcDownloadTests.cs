/*
 * Tests the PC game download path against a local API server that serves a 1 MiB file from its
 * downloads folder. It covers resuming a partial file across a pause and running the error action
 * for a missing file. It also covers the HEAD size and free-space checks, MD5 comparison and
 * deletion of a file that is still held open, and unpacking a zip and reading its install
 * shortcut. Each test points the process-wide API address at its own server, so the class runs in
 * the OP_API_URL collection.
 */
using ApiServer;
using Microsoft.AspNetCore.Builder;
using op;
using op.MVVM;
using op.MVVM.Model;
using opaccelerlib;
using opaccelerlib.NetService;
using opaccelerlib.NetService.Model;
using System.IO.Compression;

[Collection("OP_API_URL")]
public class PcDownloadTests : IAsyncLifetime
{
    /// <summary>
    /// 1 &lt;&lt; 20 is 1,048,576 bytes, filled with a pattern of period 251 rather than zeros so
    /// the final content comparison checks real data.
    /// </summary>
    private readonly byte[] _file = Enumerable.Range(0, 1 << 20).Select(i => (byte)(i * 7 % 251)).ToArray();
    private readonly string _dir = Directory.CreateTempSubdirectory("pcdl").FullName;
    private WebApplication _api;

    private string Url(string name) => $"{_api.Urls.First()}/downloads/{name}";

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(Path.Combine(_dir, "downloads"));
        File.WriteAllBytes(Path.Combine(_dir, "downloads", "game.zip"), _file);
        File.WriteAllText(Path.Combine(_dir, "data.json"), "{}");
        _api = ApiStandIn.Create(["--urls", "http://127.0.0.1:0", "--data", Path.Combine(_dir, "data.json")]);
        await _api.StartAsync();
        Environment.SetEnvironmentVariable(OPNetGlobalSetting.ApiUrlVariable, _api.Urls.First());
    }

    public async Task DisposeAsync() => await _api.DisposeAsync();

    [Fact]
    public async Task ADownloadGoesOnFromItsFileAcrossAPause()
    {
        var target = Path.Combine(_dir, "games");
        Directory.CreateDirectory(target);
        // 1000 bytes of 0xFF are already in the target. The download must keep them and continue
        // from offset 1000, as the final comparison of earlier plus the rest of _file shows.
        var earlier = Enumerable.Repeat((byte)0xFF, 1000).ToArray();
        File.WriteAllBytes(Path.Combine(target, "game.zip"), earlier);
        // Events then come on the download's thread, so the test's pause lands before the next chunk.
        SynchronizationContext.SetSynchronizationContext(null);
        var dm = new PcDownloadManagerViewModel();
        var game = new OPGameInfo { ID = 7, DownloadAddress = Uri.EscapeDataString(Url("game.zip")) };
        var paused = new TaskCompletionSource();
        var done = new TaskCompletionSource<AppDownloadInfo>();
        AppDownloadInfo added = null;
        dm.AddPcDownloadEvent += info => added = info;
        dm.OnPcDownloadProgressEvent += (g, ad, e) =>
        {
            // The percentage is received bytes over the full size; for example, 524,288 bytes
            // received gives 50.
            Assert.Equal(e.ProgressPercentage, ad.ReceivedBytesSize * 100.0 / _file.Length, 6);
            // TrySetResult succeeds only once, so only the first progress event pauses the task.
            if (paused.TrySetResult())
                dm.PauseTask(g);
        };
        dm.PcDownloadCompletedEvent += info => done.TrySetResult(info);

        var path = dm.AddTask(game, target, () => { done.TrySetException(new Exception("download failed")); paused.TrySetException(new Exception("download failed")); });
        await paused.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // Lets a chunk already in flight land before the length is read.
        await Task.Delay(300);
        var lengthWhilePaused = new FileInfo(path).Length;
        dm.ResumeTask(game);
        var completed = await done.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal((Path.Combine(target, "game.zip"), path), (path, added.DownloadInfo.SavePath));
        // Longer than the 1000 kept bytes but shorter than the whole file, which shows that the
        // pause landed mid-download and not after completion.
        Assert.InRange(lengthWhilePaused, earlier.Length + 1, _file.Length - 1);
        Assert.Equal(earlier.Concat(_file.Skip(earlier.Length)), File.ReadAllBytes(completed.DownloadInfo.SavePath));
    }

    [Fact]
    public async Task AMissingFileRunsTheErrorActionAndHasNoSize()
    {
        var dm = new PcDownloadManagerViewModel();
        var failed = new TaskCompletionSource();
        dm.PcDownloadCompletedEvent += _ => failed.TrySetException(new Exception("completed"));
        // none.zip is not in the served folder, so the error action must run and the completion
        // event must not.
        dm.AddTask(new OPGameInfo { ID = 1, DownloadAddress = Url("none.zip") }, Path.Combine(_dir, "games"), () => failed.TrySetResult());
        await failed.Task.WaitAsync(TimeSpan.FromSeconds(10));

        var head = new NetHeadRequest(Url("none.zip"));
        head.Fire();
        // A HEAD request for a missing file reports a ContentLength of 0.
        Assert.Equal(0, head.ContentLength);
    }

    [Fact]
    public void TheDiskCheckComparesTheFileSizeWithTheFreeSpace()
    {
        var head = new NetHeadRequest(Url("game.zip"));
        head.Fire();
        Assert.Equal(_file.Length, head.ContentLength);
        Assert.True(CommonHelper.Instance.GetAvailableFreeSpaceOnDisk(Path.GetPathRoot(_dir)) > 0);
        // An empty drive name yields 0 free space instead of an exception.
        Assert.Equal(0, CommonHelper.Instance.GetAvailableFreeSpaceOnDisk(""));
    }

    [Fact]
    public void AFileUnlikeItsMD5IsFoundAndDeletedWhileTheDownloaderHoldsIt()
    {
        var path = Path.Combine(_dir, "abc.zip");
        File.WriteAllText(path, "abc");
        // The extra share flags let the hash open the file while this stream holds it. The
        // expected digest is that of the content "abc" just written.
        using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete))
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", HashMD5.Create().CalculateMD5(path, FileAccess.Read, FileShare.ReadWrite));
        File.WriteAllText(path, "abd");
        Assert.NotEqual("900150983cd24fb0d6963f7d28e17f72", HashMD5.Create().CalculateMD5(path, FileAccess.Read, FileShare.ReadWrite));

        Assert.True(DirectoryHelper.FileDel(path, 1000));
        Assert.False(File.Exists(path));
        // Deleting a file that is already gone still returns true.
        Assert.True(DirectoryHelper.FileDel(path, 1000));
    }

    [Fact]
    public void AZipUnpacksAndNamesTheShortcutOfItsInstallFile()
    {
        var zip = Path.Combine(_dir, "game.zip");
        using (var z = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            using (var w = new StreamWriter(z.CreateEntry("op_install.json").Open()))
                w.Write("""{"launcher": {"shortcuts_name": "Game.lnk", "path": ".\bin\game.exe"}}""");
            z.CreateEntry("bin/game.exe");
        }
        var dir = Path.Combine(_dir, "game");

        Assert.True(CommonHelper.Instance.UnpackFiles(zip, dir));
        Assert.True(File.Exists(Path.Combine(dir, "bin", "game.exe")));
        Assert.Equal(("Game.lnk", @"bin\game.exe"), CommonHelper.Instance.GetInstallShortcut(dir));
        // A folder without op_install.json gives null.
        Assert.Null(CommonHelper.Instance.GetInstallShortcut(Path.Combine(dir, "bin")));
        // A file that is not a zip fails to unpack and returns false.
        Assert.False(CommonHelper.Instance.UnpackFiles(Path.Combine(dir, "bin", "game.exe"), dir));
    }
}
