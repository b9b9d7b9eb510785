/*
 * Runs DownloadManager against an HttpListener on a free loopback port that serves one
 * 300,000-byte random body at /files/setup.exe and answers 404 to any other path. The server
 * records each request's method and Range header in requests, and rangeSupported switches Range
 * handling off. The Download helper subscribes to the progress and completion events before
 * calling DownloadFile. Tests can then check the returned flag, the events raised, the requests
 * made and the bytes on disk.
 */
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using WebClientResumeDownload;

namespace update.Tests;

/// <summary>
/// DownloadManager against a file server on 127.0.0.1 that answers HEAD, GET and (unless told not to) Range.
/// </summary>
public sealed class DownloadManagerTests : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string dir = Directory.CreateTempSubdirectory("update-tests").FullName;
    private readonly byte[] body = new byte[300_000];
    private readonly List<string> requests = new List<string>();
    private bool rangeSupported = true;
    private readonly string baseUrl;

    public DownloadManagerTests()
    {
        // The download log goes to the data folder; keep it inside the test's folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
        // Seed 7 makes the body identical on every run.
        new Random(7).NextBytes(body);
        // Binding a TcpListener to port 0 finds a free port, which is released again so that
        // HttpListener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        baseUrl = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(baseUrl);
        listener.Start();
        Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            // GetContextAsync throws once Dispose closes the listener, and that ends the loop.
            try { ctx = await listener.GetContextAsync(); } catch { return; }
            var req = ctx.Request;
            var res = ctx.Response;
            // The lock is needed because this loop runs on a pool thread while tests read the
            // list. Entries look like "GET bytes=100000-", or "HEAD " when no range is sent.
            lock (requests) requests.Add(req.HttpMethod + " " + req.Headers["Range"]);
            if (req.Url.AbsolutePath != "/files/setup.exe")
            {
                res.StatusCode = 404;
                res.Close();
                continue;
            }
            int from = 0;
            string range = req.Headers["Range"];
            if (rangeSupported && range != null)
            {
                // Only the open-ended form bytes=N- is parsed. For example, bytes=100000- gives
                // from 100000 and Content-Range bytes 100000-299999/300000.
                from = int.Parse(range.Substring("bytes=".Length).TrimEnd('-'));
                res.StatusCode = 206;
                res.AddHeader("Content-Range", $"bytes {from}-{body.Length - 1}/{body.Length}");
            }
            // With Range off, the header is ignored and the whole body is sent with status 200.
            res.ContentLength64 = body.Length - from;
            // HEAD gets the length header but no body.
            if (req.HttpMethod != "HEAD")
            {
                await res.OutputStream.WriteAsync(body, from, body.Length - from);
            }
            res.Close();
        }
    }

    public void Dispose()
    {
        listener.Close();
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// The handlers are attached before DownloadFile, and the lists are read only after it returns.
    /// </summary>
    private (bool ok, List<CustomDownloadProgressChangedEventArgs> progress, List<AsyncCompletedEventArgs> done) Download(DownloadManager dm, string url, string path, bool check = false)
    {
        var progress = new List<CustomDownloadProgressChangedEventArgs>();
        var done = new List<AsyncCompletedEventArgs>();
        dm.ProgressChanged += (s, e) => progress.Add(e);
        dm.DownloadCompleted += (s, e) => done.Add(e);
        return (dm.DownloadFile(url, path, check), progress, done);
    }

    [Fact]
    public void FreshDownloadWritesTheWholeFile()
    {
        var path = Path.Combine(dir, "setup.exe.temp");
        var (ok, progress, done) = Download(new DownloadManager(), baseUrl + "files/setup.exe", path);

        Assert.True(ok);
        Assert.Equal(body, File.ReadAllBytes(path));
        Assert.Equal(100, progress.Last().ProgressPercentage);
        Assert.Null(Assert.Single(done).Error);
    }

    [Fact]
    public void PartialFileIsResumedFromItsLength()
    {
        var path = Path.Combine(dir, "setup.exe.temp");
        // A 100,000-byte prefix on disk makes the client ask for bytes=100000-, and its first
        // progress count already includes those bytes.
        File.WriteAllBytes(path, body.Take(100_000).ToArray());
        var dm = new DownloadManager();
        var (ok, progress, done) = Download(dm, baseUrl + "files/setup.exe", path);

        Assert.True(ok);
        Assert.True(dm.IsResume);
        Assert.Contains("GET bytes=100000-", requests);
        Assert.Equal(body, File.ReadAllBytes(path));
        Assert.True(progress.First().BytesReceived > 100_000);
        Assert.Null(Assert.Single(done).Error);
    }

    [Fact]
    public void CompleteFileIsKeptWhenCheckingLocalFile()
    {
        var path = Path.Combine(dir, "setup.exe");
        File.WriteAllBytes(path, body);
        // With check true and a complete file in place, no GET is sent and no progress is raised,
        // but completion still fires once.
        var (ok, progress, done) = Download(new DownloadManager(), baseUrl + "files/setup.exe", path, check: true);

        Assert.True(ok);
        Assert.DoesNotContain(requests, r => r.StartsWith("GET"));
        Assert.Empty(progress);
        Assert.Null(Assert.Single(done).Error);
    }

    [Fact]
    public void CompleteFileIsDownloadedAgainWithoutTheCheck()
    {
        var path = Path.Combine(dir, "setup.exe.temp");
        // Without the check, a full-length file of zeros is fetched again from offset 0 and
        // overwritten with the real body.
        File.WriteAllBytes(path, new byte[body.Length]);
        var (ok, _, _) = Download(new DownloadManager(), baseUrl + "files/setup.exe", path);

        Assert.True(ok);
        Assert.Contains("GET bytes=0-", requests);
        Assert.Equal(body, File.ReadAllBytes(path));
    }

    [Fact]
    public void ServerWithoutRangeReplacesThePartialFile()
    {
        // The client still asks for the range, but it receives the whole body and must replace its
        // partial file.
        rangeSupported = false;
        var path = Path.Combine(dir, "setup.exe.temp");
        File.WriteAllBytes(path, body.Take(100_000).ToArray());

        var (ok, _, done) = Download(new DownloadManager(), baseUrl + "files/setup.exe", path);
        Assert.True(ok);
        Assert.Contains("GET bytes=100000-", requests);
        Assert.Equal(body, File.ReadAllBytes(path));
        Assert.Null(Assert.Single(done).Error);
    }

    [Fact]
    public void MissingFileReportsAnError()
    {
        var path = Path.Combine(dir, "nothing.exe.temp");
        // The 404 yields false, no progress, no file, and a WebException in the single completion
        // event.
        var (ok, progress, done) = Download(new DownloadManager(), baseUrl + "files/nothing.exe", path);

        Assert.False(ok);
        Assert.False(File.Exists(path));
        Assert.Empty(progress);
        Assert.IsType<WebException>(Assert.Single(done).Error);
    }
}
