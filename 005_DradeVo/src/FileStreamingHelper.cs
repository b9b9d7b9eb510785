/*
 * Receives uploads without buffering them. StreamFilesArray reads a JSON manifest, checks free
 * space and creates each package's folder. StreamFiles then reads a multipart body section by
 * section, appending each file to disk while updating the static pi with progress, speed and
 * remaining time. Each result goes to CommonHelper.mess as JSON with code 1 or 0. NotifyClient
 * sends pi to a local client over a named pipe; the manifest must come first, or files find no
 * package to match.
 */
using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DradeVo
{
    /// <summary>
    /// 流式接收上传：/json 的上传清单，/file 的文件内容；状态经命名管道通知本机客户端
    /// </summary>
    public class FileStreamingHelper
    {
        public const string          PipeName         = "DradeVo";//客户端监听的命名管道
        public static int            ChangeBytes;//2:有数据到达 1:定时器已看过 0:没有传输
        /// <summary>
        /// The package whose status NotifyClient sends: the manifest's first package at first, then
        /// the package matching each file's fields, or the previous one when none matches.
        /// </summary>
        public static PackageInfo    pi               = new PackageInfo();
        public static FileStream     fs;
        /// <summary>
        /// Lets only one NotifyClient call at a time open the pipe and write, so status lines do
        /// not interleave.
        /// </summary>
        private static readonly object notifyLock     = new object();

        /// <summary>
        /// 不让 MVC 先把表单读进内存
        /// </summary>
        [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
        public class DisableFormValueModelBindingAttribute : Attribute, IResourceFilter
        {
            public void OnResourceExecuting(ResourceExecutingContext context)
            {
                // All three form factories are removed because any of them would read the whole
                // body before the action can stream it.
                context.ValueProviderFactories.RemoveType<FormValueProviderFactory>();
                context.ValueProviderFactories.RemoveType<FormFileValueProviderFactory>();
                context.ValueProviderFactories.RemoveType<JQueryFormValueProviderFactory>();
            }

            public void OnResourceExecuted(ResourceExecutedContext context)
            {
            }
        }

        /// <summary>
        /// 上传清单：JSON 数组，每项一个包（GameName、PackageName、Version、PackageSize 字节数）；检查磁盘空间并建好目录
        /// </summary>
        public static async Task StreamFilesArray(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body, Encoding.UTF8))
            {
                CommonHelper.ja = JArray.Parse(await reader.ReadToEndAsync());
            }
            CommonHelper.Packages = CommonHelper.ja.ToObject<PackageInfo[]>();
            // Example: packages of 300 MB and 200 MB need 500 MB free on the drive holding the
            // upload folder; with less, no folder is created and code 0 is reported.
            long need = (long)CommonHelper.Packages.Sum(p => p.PackageSize);
            long free = CommonHelper.GetAvailableFreeSpaceOnDisk(Path.GetPathRoot(Path.GetFullPath(CommonHelper.uploadDir)));
            if (free < need)
            {
                CommonHelper.mess = "{\"code\":0" + $",\"message\":\"磁盘空间不足：需要{GetSizeMB(need)}，可用{GetSizeMB(free)}\"}}";
                return;
            }
            foreach (var p in CommonHelper.Packages)
            {
                var dir = CommonHelper.uploadDir + "\\" + p.PackageName + "\\" + p.Version;
                Directory.CreateDirectory(dir);
                p.PackageSizeMB = GetSizeMB(p.PackageSize);
                p.Icon = dir + "\\" + CommonHelper.icoName;
            }
            pi = CommonHelper.Packages.FirstOrDefault() ?? pi;
            CommonHelper.mess = "{\"code\":1" + $",\"message\":\"{DateTime.Now}收到{CommonHelper.Packages.Length}个包的上传清单\"}}";
        }

        /// <summary>
        /// 上传文件：multipart 表单，每个文件先给字段 packageName、version、fileName、fileMD5（与 GetFileResumePoint 相同），
        /// 再给文件段，内容从 GetFileResumePoint 返回的续传点开始，接在已有内容后面写入；写完校验 MD5
        /// </summary>
        public static async Task StreamFiles(HttpRequest request)
        {
            var boundary = HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(request.ContentType).Boundary).Value;
            var reader = new MultipartReader(boundary, request.Body);
            var form = new Dictionary<string, string>();
            int count = 0;
            ChangeBytes = 2;
            MultipartSection section;
            while ((section = await reader.ReadNextSectionAsync()) != null)
            {
                var cd = ContentDispositionHeaderValue.Parse(section.ContentDisposition);
                // Non-file sections are stored as fields by name and the dictionary is never
                // cleared, so a file sent without its own fields reuses the previous file's
                // values.
                if (!cd.IsFileDisposition())
                {
                    form[cd.Name.Value] = await section.ReadAsStringAsync();
                    continue;
                }
                string packageName = form.GetValueOrDefault("packageName"), version = form.GetValueOrDefault("version");
                string fileName = form.GetValueOrDefault("fileName"), md5 = form.GetValueOrDefault("fileMD5");
                string outputPath = CommonHelper.uploadDir + "\\" + packageName + "\\" + version + "\\" + fileName;
                pi = CommonHelper.Packages?.FirstOrDefault(p => p.PackageName == packageName && p.Version == version) ?? pi;
                pi.UpFileInfo = fileName;
                pi.IsUploading = 1;
                pi.ExpStatus = 0;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath)));
                // Append mode adds to whatever is already on disk, which is what makes resuming
                // work, so the sender must start at the resume point, not at byte 0.
                var file = fs = new FileStream(outputPath, FileMode.Append);
                try
                {
                    var watch = Stopwatch.StartNew();
                    var buffer = new byte[81920];
                    long received = 0;
                    int n;
                    while ((n = await section.Body.ReadAsync(buffer)) > 0)
                    {
                        await file.WriteAsync(buffer.AsMemory(0, n));
                        ChangeBytes = 2;
                        received += n;
                        // UplodedBytes counts the whole package across files and requests, while
                        // received counts only this file for the speed figure.
                        pi.UplodedBytes += n;
                        pi.UplodedBytesMB = GetSizeMB(pi.UplodedBytes);
                        // Example: 250 of 1,000 bytes gives 25; more bytes than PackageSize stays
                        // at 100, and a PackageSize of 0 gives 0 instead of dividing by zero.
                        pi.Progress = pi.PackageSize > 0 ? Math.Round(Math.Min(100, pi.UplodedBytes * 100 / pi.PackageSize), 1) : 0;
                        // Speed is this file's bytes over its elapsed time, floored at 1 ms so the
                        // first chunk cannot divide by zero; 20 MB in 2 s is 10 MB/s.
                        double speed = received / Math.Max(watch.Elapsed.TotalSeconds, 0.001);
                        pi.UploadSpeed = GetSizeMB(speed) + "/S";
                        // Remaining time is the package's bytes left divided by the current speed:
                        // 50 MB left at 10 MB/s gives 00:00:05.
                        pi.OverTime = TimeSpan.FromSeconds(Math.Round(Math.Max(0, pi.PackageSize - pi.UplodedBytes) / speed)).ToString();
                    }
                }
                finally
                {
                    // Runs even when reading the body fails, so the file is released and the
                    // appended part stays on disk for a later resume.
                    file.Close();
                    pi.IsUploading = 0;
                }
                // The hash covers the whole file after appending; an empty fileMD5 skips the
                // check, and a mismatch deletes the file and stops reading further sections.
                if (!string.IsNullOrEmpty(md5) && !md5.Equals(CommonHelper.GetFileMd5(outputPath), StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(outputPath);
                    ChangeBytes = 0;
                    CommonHelper.mess = "{\"code\":0" + $",\"message\":\"{fileName}校验失败，请重新上传\"}}";
                    return;
                }
                pi.UploadedFiles++;
                count++;
            }
            ChangeBytes = 0;
            CommonHelper.mess = "{\"code\":1" + $",\"message\":\"{DateTime.Now}{count}个文件上传成功\"}}";
        }

        /// <summary>
        /// 经命名管道把当前包的状态发给本机客户端：true 连接成功，false 传输中断；客户端不在时抛出异常
        /// </summary>
        public static void NotifyClient(bool isConnected)
        {
            lock (notifyLock)
            {
                using (var pipe = new NamedPipeClientStream(CommonHelper.pipeServerName, PipeName, PipeDirection.Out))
                {
                    pipe.Connect(1000);
                    CommonHelper.sw = new StreamWriter(pipe);
                    CommonHelper.sw.WriteLine(JsonConvert.SerializeObject(new { code = isConnected ? 1 : 0, message = pi }));
                    CommonHelper.sw.Flush();
                }
            }
        }

        private static string GetSizeMB(double bytes)
        {
            // 1048576 is 1024 x 1024; 5,242,880 bytes gives 5.00MB, with the current culture's
            // decimal separator.
            return (bytes / 1048576).ToString("F2") + "MB";
        }
    }
}
