/*
 * Serves the HTTP side of a resumable upload client: a connect handshake, two streaming upload
 * endpoints and a query for how many bytes of a file the server already holds. The upload work is
 * handed to FileStreamingHelper, and both upload endpoints reply with whatever JSON text sits in
 * the static CommonHelper.mess once the helper returns, so that shared field carries the message
 * from helper to response. Every endpoint appends to a per-day log file in the log folder under
 * the base directory, and catches exceptions so that it returns a reply instead of failing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;

namespace DradeVo.Controllers
{
    /// <summary>
    /// file
    /// </summary>
    [ApiController]
    public class UploadController : ControllerBase
    {

        private readonly IConfiguration Configuration;
        public UploadController(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// 客户端连接时初始化
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("init")]
        [FileStreamingHelper.DisableFormValueModelBinding]
        public IActionResult Init() 
        {
            try
            {
                // The reply is built by hand as JSON text with code 1, the current time and the
                // caller's remote IP. It is stored in the static shared message, so it stays
                // visible to later requests until something overwrites it.
                CommonHelper.mess = "{\"code\":1" + $",\"message\":\"{DateTime.Now}与客户端[{Request.HttpContext.Connection.RemoteIpAddress}]连接成功\"}}";
                // Json.NET parses the message before it is written, so the log gets the parsed
                // object's text rather than the raw string. The date in the file name gives one
                // log file per day.
                System.IO.File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-log.txt", JsonConvert.DeserializeObject(CommonHelper.mess) + "\n");
                // The notice is sent only when the flag string is exactly "1"; true marks a
                // connection, while the watchdog timer in Program passes false for an
                // interruption.
                if(CommonHelper.isNotifyClient=="1")
                {
                    FileStreamingHelper.NotifyClient(true);
                }
                return new ContentResult { Content = CommonHelper.mess, ContentType = "application/json" };

            }
            catch (Exception ex)
            {
                // On failure the shared message becomes a code 0 text, but the response body below
                // is a fixed prefix followed by the exception text, not that message.
                CommonHelper.mess = "{\"code\":0" + $",\"message\":\"{DateTime.Now}与客户端[{Request.HttpContext.Connection.RemoteIpAddress}]连接异常\"}}";
                System.IO.File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-log.txt", "Init异常：" + ex?.ToString() + "\n");
                return new ContentResult { Content = "初始化通知客户端异常：" + ex, ContentType = "application/json" };
            }
        }





        /// <summary>
        /// 上传文件信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("json")]
        public async Task<IActionResult> UploadFileInfo()
        {
            try
            {
                // When this completes, the reply is the current CommonHelper.mess; if the helper
                // leaves it unchanged, the client receives the previous request's message.
                await FileStreamingHelper.StreamFilesArray(Request).ConfigureAwait(false);
                return new ContentResult { Content = CommonHelper.mess, ContentType = "application/json" };
            }
            catch (Exception ex)
            {
                System.IO.File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-log.txt", "UploadFileInfo异常：" + ex?.ToString() + "\n");
                // Any failure returns a fixed short text, and the exception details go only to the
                // log.
                return new ContentResult { Content = "异常", ContentType = "application/json" };
            }
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("file")]
        public async Task<IActionResult> UploadFile()
        {
            try
            {
                await FileStreamingHelper.StreamFiles(Request).ConfigureAwait(false);
                return new ContentResult { Content = CommonHelper.mess, ContentType = "application/json" };
            }
            catch (Exception ex)
            {
                System.IO.File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-log.txt", "UploadFile异常：" + ex?.ToString() + "\n");
                return new ContentResult { Content = "异常", ContentType = "application/json" };
            }
        }

        /// <summary>
        /// 获取文件已上传大小
        /// </summary>
        /// <param name="packageName"></param>
        /// <param name="version"></param>
        /// <param name="fileName"></param>
        /// <param name="fileMD5"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetFileResumePoint")]
        public long GetFileResumePoint(string packageName, string version, string fileName, string fileMD5)
        {
            try
            {
                var outputPath = CommonHelper.uploadDir+"\\" + packageName + "\\" + version + "\\" + fileName;
                // Both paths go through GetFullPath, which resolves ".." segments, so the prefix
                // check compares real locations. For example a fileName of "..\..\x" resolves
                // outside the upload root and the result is 0.
                var baseDir = System.IO.Path.GetFullPath(CommonHelper.uploadDir + "\\");
                outputPath = System.IO.Path.GetFullPath(outputPath);
                long filesize;
                if (outputPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) && System.IO.File.Exists(outputPath))
                {
                    // File.Exists has already been checked, so OpenWrite opens an existing file
                    // here and does not create one. If the file is locked elsewhere the open
                    // throws, and the catch returns 0.
                    FileStream fileStream = System.IO.File.OpenWrite(outputPath);
                    filesize = fileStream.Length;
                    fileStream.Close();
                }
                else
                {
                    filesize = 0;
                }
                var mess = "{\"code\":1" + $",\"message\":\"{DateTime.Now}与客户端[{Request.HttpContext.Connection.RemoteIpAddress}]获取{packageName}/{version}/{fileName}进度为{filesize}成功\"}}";
                System.IO.File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-log.txt", mess + "\n");
                // The byte count is the offset an upload of this file can continue from; 0 means
                // start from the beginning.
                return filesize;
            }
            catch(Exception ex)
            {
                System.IO.File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-log.txt", "GetFileResumePoint异常：" + ex?.ToString() + "\n");
                return 0;
            }
            
        }
    }
}
