/*
 * Downloads a file over HTTP to local disk, resuming a shorter local copy where the server allows
 * it and reporting progress and completion through events. DownloadFileEx builds the store folder
 * and file name from the URL's path segments and hands off to DownloadFile. DownloadFile reads the
 * server size with a HEAD request and decides whether the local file is already complete, must be
 * deleted or can be extended, then calls DownloadFileWithResume to stream the remaining bytes.
 * DownloadCompleted is raised for success and failure alike, carrying the exception when there is
 * one, and ProgressChanged fires after each chunk is written.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using update.Tools;

namespace WebClientResumeDownload
{
   
    public class DownloadManager
    {
        public event EventHandler<CustomDownloadProgressChangedEventArgs> ProgressChanged;
        public event AsyncCompletedEventHandler DownloadCompleted;
        /// <summary>
        /// DownloadFile sets this to true when it keeps a shorter local file to extend, and this
        /// class never sets it back to false.
        /// </summary>
        public bool IsResume { get;private set; } =false;

        public string LocalPath { get; protected set; }

        /// <summary>
        /// Sends a HEAD request so only headers come back; ContentLength is -1 when the server
        /// sends no length, and callers treat any value not above 0 as unknown.
        /// </summary>
        private long GetContentLengthFromUrl(string url)
        {
            HttpWebRequest webReq = (HttpWebRequest)HttpWebRequest.Create(url);
            webReq.KeepAlive = false;
            webReq.Timeout = 5000;
            webReq.Method = "HEAD";
            using (HttpWebResponse webRes = (HttpWebResponse)webReq.GetResponse())
            {
                return webRes.ContentLength;
            }
        }
        public bool DownloadFileEx(string url,string StoreParentDir = "")
        {
            Uri uri = new Uri(url);

            string[] segments =uri.Segments;
            int count=segments.Count();
            if(string.IsNullOrEmpty(StoreParentDir))
            {
                if (count >2)
                {
                    StoreParentDir = segments[count-2];
                    StoreParentDir = StoreParentDir.TrimEnd('/');
                }else
                {
                    StoreParentDir = ".";
                }
            }

            string fileName = count >1 ? segments[count-1] :string.Empty;
            if(string.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }

            string storePath = Path.Combine(DirectoryHelper.CreateConfigDirectory(StoreParentDir), fileName);

            // Passing true lets an existing file whose size equals the server size count as done
            // with no transfer.
            return DownloadFile(url, storePath,true);
        }

        public bool DownloadFile(string url, string filePath,bool isCheckLocalFile=false)
        {
            string logPath = ConfigHelper.GetConfigPath() + "\\" + "update.log";
            this.LocalPath = filePath;
           
            try
            {
               
                long fileLength = GetContentLengthFromUrl(url);
                LogHelper.WriteLog(string.Format("download get file length->{0}", fileLength), logPath);
                // Example: server size 1000 and local size 400 resumes from byte 400; local size
                // 1000 or more, or any local file when the size is unknown (-1), is deleted and
                // fetched again.
                if (File.Exists(filePath))
                {
                    FileInfo fi = new FileInfo(filePath);
                    if (isCheckLocalFile)
                    {
                        if (fi.Length == fileLength)
                        {
                            DownloadCompleted?.Invoke(this, new AsyncCompletedEventArgs(null, false, null));
                            return true;
                        }
                       
                    }
                    if (fi.Length >= fileLength)
                    {
                        File.Delete(filePath);
                        
                    }
                    else
                    {
                        IsResume = true;
                    }
                }

                DownloadFileWithResume(url, filePath, fileLength);
                FileInfo downloadedFile = new FileInfo(filePath);
                // The size check is skipped when the server gave no positive length, since there
                // is nothing to compare against.
                if (fileLength > 0)
                {
                    if (downloadedFile.Length == fileLength)
                    {
                        DownloadCompleted?.Invoke(this, new AsyncCompletedEventArgs(null, false, null));
                    }
                    else
                    {
                        // This throw is caught below, so it is reported through DownloadCompleted
                        // and the method returns false.
                        throw new WebException(string.Format("download file size not match file lenght-> {0}  total lenght->{1}", downloadedFile.Length, fileLength));
                    }
                }
                else
                {
                    DownloadCompleted?.Invoke(this, new AsyncCompletedEventArgs(null, false, null));
                }

                return true;
            }
            catch (Exception e)
            {
                // The args carry the exception as Error with Cancelled set to true.
                DownloadCompleted?.Invoke(this, new AsyncCompletedEventArgs(e, true, null));
            }
            return false;
        }
        private void DownloadFileWithResume(string sourceUrl, string destinationPath, long totalBytes)
        {
            long startPos = 0;
            if (File.Exists(destinationPath))
            {
                FileInfo fi = new FileInfo(destinationPath);
                // DownloadFile has already deleted any file at least as long as the server copy,
                // so the existing length is the offset to resume from.
                startPos = fi.Length;
            }
            // OpenOrCreate keeps the existing bytes, and seeking to the end makes the new data
            // append after them.
            using (FileStream writer = new FileStream(destinationPath, System.IO.FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
            {
                writer.Seek(0, SeekOrigin.End);
                try
                {
                    HttpWebRequest webReq = (HttpWebRequest)HttpWebRequest.Create(sourceUrl);
                    // Asks for the bytes from startPos to the end; with 0 the request covers the
                    // whole file.
                    webReq.AddRange(startPos);
                    webReq.Timeout = 5000;
                    webReq.KeepAlive = false;

                    using (HttpWebResponse webRes = (HttpWebResponse)webReq.GetResponse())
                    {
                        // A server that ignores the range answers with the whole file: it replaces the partial one.
                        if (startPos > 0 && webRes.StatusCode != HttpStatusCode.PartialContent)
                        {
                            startPos = 0;
                            // Truncating also moves the write position back to 0, so the full body
                            // overwrites the old partial data.
                            writer.SetLength(0);
                        }
                        using (Stream strResponse = webRes.GetResponseStream())
                        {
                            Byte[] downBuffer = new Byte[8192];
                            int bytesSize;
                            long bytesDownloaded = startPos;
                            bytesSize = strResponse.Read(downBuffer, 0, downBuffer.Length);
                            while (bytesSize > 0)
                            {
                                writer.Write(downBuffer, 0, bytesSize);
                                bytesDownloaded += bytesSize;
                                // Counting starts at startPos, so a resumed transfer reports the
                                // bytes already on disk; for example, 400 plus 112 of 1024 gives
                                // 50.
                                int percentDone = totalBytes > 0 ? (int) (bytesDownloaded * 100 / totalBytes) : 0;

                                ProgressChanged?.Invoke(this, new CustomDownloadProgressChangedEventArgs(bytesDownloaded,totalBytes,percentDone));

                                bytesSize = strResponse.Read(downBuffer, 0, downBuffer.Length);
                            }
                            // Forces the data to disk before DownloadFile measures the file
                            // length.
                            writer.Flush(true);
                            writer.Close();
                        }
                    }
                }
                catch(Exception)
                {
                    // Whatever was written stays on disk for a later resume, and rethrowing lets
                    // DownloadFile report the failure.
                    writer.Flush(true);
                    writer.Close();
                    throw;
                }
            }
        }
    }
}
