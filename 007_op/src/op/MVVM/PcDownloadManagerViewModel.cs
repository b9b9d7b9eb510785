using Downloader;
using op.MVVM.Model;
using opaccelerlib.NetService.Model;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using HttpStatusCode = System.Net.HttpStatusCode;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace op.MVVM
{
    /// <summary>
    /// The PC downloads, one per game ID: the file at the game's DownloadAddress is fetched over HTTP into a folder,
    /// going on from what the file already holds (a Range request), and can be paused and resumed. Progress comes
    /// about twice a second. The events and the error action run in the context of the thread that added the task
    /// (the UI thread), or on the download's own thread when it has none.
    /// </summary>
    public class PcDownloadManagerViewModel
    {
        private static readonly HttpClient Http = new HttpClient();
        private const int ProgressMs = 500;
        private readonly Dictionary<int, AppDownloadInfo> tasks = new Dictionary<int, AppDownloadInfo>();

        public event Action<OPGameInfo, AivmDownloadViewModel, DownloadProgressChangedEventArgs> OnPcDownloadProgressEvent;
        public event Action<AppDownloadInfo> AddPcDownloadEvent;
        public event Action<AppDownloadInfo> PcDownloadCompletedEvent;

        /// <summary>
        /// Starts the game's download into dir (made when missing) and returns the file's path there, named as the
        /// address's file; onError runs when the transfer fails.
        /// </summary>
        public string AddTask(OPGameInfo game, string dir, Action onError)
        {
            var url = HttpUtility.UrlDecode(game.DownloadAddress);
            Directory.CreateDirectory(dir);
            var task = new AppDownloadInfo
            {
                GameInfo = game,
                DownloadInfo = new AivmDownloadViewModel
                {
                    Url = url,
                    SavePath = Path.Combine(dir, Path.GetFileName(url)),
                    OnError = onError,
                    Context = SynchronizationContext.Current,
                },
            };
            RemoveTask(game);
            lock (tasks) tasks[game.ID] = task;
            AddPcDownloadEvent?.Invoke(task);
            Start(task);
            return task.DownloadInfo.SavePath;
        }

        /// <summary>
        /// Stops the transfer; the file keeps what came.
        /// </summary>
        public void PauseTask(OPGameInfo game)
        {
            Find(game.ID)?.DownloadInfo.Cancel?.Cancel();
        }

        /// <summary>
        /// Goes on from the end of the file, once the paused transfer has stopped.
        /// </summary>
        public void ResumeTask(OPGameInfo game)
        {
            var task = Find(game.ID);
            if (task != null && task.DownloadInfo.Cancel?.IsCancellationRequested != false)
                Start(task);
        }

        /// <summary>
        /// Stops and forgets the download; the file stays for the caller to delete.
        /// </summary>
        public void RemoveTask(OPGameInfo game)
        {
            AppDownloadInfo task;
            lock (tasks)
            {
                if (!tasks.Remove(game.ID, out task))
                    return;
            }
            task.DownloadInfo.Cancel?.Cancel();
        }

        private AppDownloadInfo Find(int id)
        {
            lock (tasks) return tasks.TryGetValue(id, out var task) ? task : null;
        }

        private void Start(AppDownloadInfo task)
        {
            var dl = task.DownloadInfo;
            var cancel = dl.Cancel = new CancellationTokenSource();
            var before = dl.Running;
            dl.Running = Task.Run(async () =>
            {
                await before;
                await Run(task, cancel.Token);
            });
        }

        private async Task Run(AppDownloadInfo task, CancellationToken token)
        {
            var dl = task.DownloadInfo;
            try
            {
                long from = File.Exists(dl.SavePath) ? new FileInfo(dl.SavePath).Length : 0;
                using var request = new HttpRequestMessage(HttpMethod.Get, dl.Url);
                if (from > 0)
                    request.Headers.Range = new RangeHeaderValue(from, null);
                using var response = await Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
                response.EnsureSuccessStatusCode();
                // A server that ignores the range sends the whole file: start it again.
                if (response.StatusCode != HttpStatusCode.PartialContent)
                    from = 0;
                var total = from + (response.Content.Headers.ContentLength ?? 0);
                using (var body = await response.Content.ReadAsStreamAsync(token))
                using (var file = new FileStream(dl.SavePath, from > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                {
                    dl.ReceivedBytesSize = from;
                    var buffer = new byte[81920];
                    var clock = Stopwatch.StartNew();
                    long lastMs = -ProgressMs, lastBytes = from;
                    int n;
                    while ((n = await body.ReadAsync(buffer, token)) > 0)
                    {
                        file.Write(buffer, 0, n);
                        dl.ReceivedBytesSize += n;
                        var ms = clock.ElapsedMilliseconds;
                        if (ms - lastMs >= ProgressMs)
                        {
                            var speed = (dl.ReceivedBytesSize - lastBytes) * 1000.0 / Math.Max(ms - Math.Max(lastMs, 0), 1);
                            (lastMs, lastBytes) = (ms, dl.ReceivedBytesSize);
                            var args = new DownloadProgressChangedEventArgs(dl.ReceivedBytesSize, total, speed);
                            Raise(dl, () => OnPcDownloadProgressEvent?.Invoke(task.GameInfo, dl, args));
                        }
                        token.ThrowIfCancellationRequested();
                    }
                }
                Raise(dl, () => PcDownloadCompletedEvent?.Invoke(task));
            }
            catch (Exception) when (token.IsCancellationRequested)
            {
                // paused or removed
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"download {dl.Url}");
                Raise(dl, dl.OnError);
            }
        }

        private static void Raise(AivmDownloadViewModel dl, Action action)
        {
            if (action == null)
                return;
            if (dl.Context == null)
                action();
            else
                dl.Context.Post(_ => action(), null);
        }
    }
}
