// Stand-in for the Qiniu cloud-storage SDK (namespaces Qiniu.Storage and Qiniu.Http, not served here): a form
// upload, one multipart POST with the fields token, key and file, answered with the stored key as JSON. The
// storage zones name no hosts here: every zone uploads to the address in the environment variable
// QINIU_UP_URL (the API stand-in serves one at /qiniu/upload).
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Qiniu.Storage
{
    public enum ChunkUnit { U512K }

    public class Zone
    {
        public const string UploadUrlVariable = "QINIU_UP_URL";

        public string UploadUrl => Environment.GetEnvironmentVariable(UploadUrlVariable);

        public static Zone ZoneCnEast { get; } = new Zone();
    }

    public class Config
    {
        public Zone Zone { get; set; } = Zone.ZoneCnEast;
        public bool UseHttps { get; set; }
        public bool UseCdnDomains { get; set; }
        public ChunkUnit ChunkSize { get; set; }
    }

    public class PutExtra
    {
    }

    public class FormUploader
    {
        private readonly Config config;

        public FormUploader(Config config)
        {
            this.config = config;
        }

        /// <summary>
        /// Uploads the stream under key with the upload token. A refused or failed upload gives its status code
        /// (or -1 when nothing answered) and the reason in Text.
        /// </summary>
        public async Task<Qiniu.Http.HttpResult> UploadStream(Stream stream, string key, string token, PutExtra putExtra)
        {
            var result = new Qiniu.Http.HttpResult();
            try
            {
                using var client = new HttpClient();
                using var form = new MultipartFormDataContent
                {
                    { new StringContent(token ?? ""), "token" },
                    { new StringContent(key ?? ""), "key" },
                };
                var file = new StreamContent(stream);
                file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                form.Add(file, "file", Path.GetFileName(key ?? "file"));
                using var response = await client.PostAsync(config.Zone.UploadUrl, form);
                result.Code = (int)response.StatusCode;
                result.Text = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                result.Code = -1;
                result.Text = ex.Message;
            }
            return result;
        }
    }
}

namespace Qiniu.Http
{
    public class HttpResult
    {
        /// <summary>The HTTP status code; 200 when the file was stored.</summary>
        public int Code { get; set; }
        public string Text { get; set; }
    }
}
