/*
 * Writes log entries to files, dropping those below a global minimum level and either writing them
 * at once or queuing them for a timer that drains the queue on a background thread. Public write
 * methods format a message, optionally append the caller's file and line, and pass it to
 * WriteLogBasicAsyn, which filters and queues or writes. WriteLogBasic turns a folder path into a
 * yyMMdd.log file, rolls over to numbered siblings at a size limit and appends a timestamped,
 * level-tagged block. The queue, timer, level and location switch are static and shared by all
 * instances; each instance holds only its Path. Further helpers look up enum values by Description
 * attribute and launch an external reporting process.
 */
using System;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using updater.Model;
using Newtonsoft.Json;
using updater.Tools;

namespace update.Tools
{
    /// <summary>
    /// Payload of EventLogInfo: the level, the bare message and a timestamp down to ten-millionths
    /// of a second.
    /// </summary>
    public class LogEntity
    {
        public LogLevel level { get; set; }
        public string msg { get; set; }
        public string timestamp { get; set; }
    }
    /// <summary>
    /// 日志记录类,支持
    /// 异常到日志文件//
    /// 日志记录等级配置
    /// 存储文件写入自动切换。
    /// </summary>
    public class LogHelper
    {
       
        public delegate void LogInfo(LogEntity logStatus);
        private static event LogInfo _eventLogInfo;
        /// <summary>
        /// Static listeners fed by WriteLogConsole before level filtering, so they also see entries
        /// below OutLogLevel; null handlers are ignored.
        /// </summary>
        public static event LogInfo EventLogInfo
        {
            add
            {
                if (value != null)
                {
                    _eventLogInfo += value;
                }
            }
            remove
            {
                if (_eventLogInfo == null)
                    return;
                if (value != null)
                {
                    _eventLogInfo -= value;
                }
            }
        }

      

        /// <summary>
        /// 写入日志路径
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Minimum level written: WriteLogBasicAsyn drops any entry whose level is below it in the
        /// enum's numeric order.
        /// </summary>
        public static LogLevel OutLogLevel { get;private set; } = LogLevel.Debug;
        /// <summary>
        /// When false, no caller file and line is appended to any entry.
        /// </summary>
        private static bool IsOutFileDes { get; set; } = true;


        /// <summary>
        /// One-shot drain timer, null while no drain is pending; the first entry queued after it
        /// goes idle creates a new one.
        /// </summary>
        private static System.Timers.Timer logTimer { get;  set; }

        
        
        //定义一个全局无错误的log队列
        private static ConcurrentQueue<LogStatus> LogPool = new ConcurrentQueue<LogStatus>();

        /// <summary>
        /// Handle to a named system-wide mutex, reopened on each queued write and closed before
        /// WriteLogBasicAsyn returns; it is never waited on, only the createdNew result of opening
        /// it is read.
        /// </summary>
        private static Mutex logtimerlock;

    




        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="path">日志保存路径</param>
        public LogHelper(string path)
        {
            // Path is kept as given: WriteErrorLog appends the file name directly, while WriteLog
            // and WriteLogConsole pass it to WriteLogBasic, which treats a path without extension
            // as a folder.
            Path = path;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public static void SetOutFileDes(bool status)
        {
            IsOutFileDes = status;
        }



        /// <summary>
        /// Leaves Path null, so entries then need an explicit path or errorPath.
        /// </summary>
        public LogHelper()
        {
        }
        public static void SetLogLevel(LogLevel level)
        {
            OutLogLevel = level;

        }
        /// <summary>
        /// Resolves the text by Description attribute or field name through GetEnumName and throws
        /// ArgumentException when nothing matches.
        /// </summary>
        public static void SetLogLevel(string level)
        {
            OutLogLevel = GetEnumName<LogLevel>(level);
        }
        /// <summary>
        /// 写入错误日志 [Path]
        /// </summary>
        /// <param name="error">Exception错误类</param>
        /// <param name="maxLength">写入文件限制长度(默认)</param>
        /// <param name="isExtension">是否扩展文件(默认)</param>
        /// <param name="extension">扩展文件名简称[上标]example:log1</param>
        /// <param name="errorPath">日志路径</param>
        
        public void WriteError(Exception error, LogLevel level=LogLevel.Error, long maxLength = 1024 * 1024 * 5, bool isExtension = true, string extension = "nk", string errorPath = "", bool asyn = true)
        {
            // A null error yields empty fields rather than an exception, since every member is
            // read through the null-conditional operator.
            WriteErrorLog($"msg:{error?.Message},source:{error?.Source},stack_trace:{error?.StackTrace},tartget_site:{error?.TargetSite}", level, maxLength, isExtension, extension, errorPath, asyn);
        }
        /// <summary>
        /// 写入错误日志 [Path]
        /// </summary>
        /// <param name="log">日志内容</param>
        /// <param name="maxLength">写入文件限制长度(默认)</param>
        /// <param name="isExtension">是否扩展文件(默认)</param>
        /// <param name="extension">扩展文件名简称[上标]example:log1</param>
        /// <param name="errorPath">日志路径</param>
        public void WriteErrorLog(string log, LogLevel level = LogLevel.Debug, long maxLength = 1024 * 1024 * 5, bool isExtension = true, string extension = "nk", string errorPath = "", bool asyn = true)
        {
            // Uses errorPath when it is not blank and Path otherwise, then appends the yyMMdd
            // stamp and .log, so a folder ending in a separator gets one file per day; a null log
            // becomes an empty message.
            WriteLogBasicAsyn(log ?? "", (!string.IsNullOrWhiteSpace(errorPath) ? errorPath : Path) + DateTime.Now.ToString("yyMMdd") + ".log", level, maxLength, isExtension, extension, istimestamp_p: true, asyn);
        }

        /// <summary>
        /// 写入错误日志 [errorPath]
        /// </summary>
        /// <param name="error">Exception错误类</param>
        /// <param name="maxLength">写入文件限制长度(默认)</param>
        /// <param name="isExtension">是否扩展文件(默认)</param>
        /// <param name="extension">扩展文件名简称[上标]example:log1</param>
        /// <param name="errorPath">日志路径</param>
        public static void WriteErrorLog(Exception error,  LogLevel level = LogLevel.Error, long maxLength = 1024 * 1024 * 5, bool isExtension = true, string extension = "nk", string errorPath = "", bool asyn = true, bool outconsole = false)
        {
            // errorPath is a folder ending with a separator, as for the instance WriteErrorLog: the entry goes to its yyMMdd.log.
            WriteLogBasicAsyn($"msg:{error?.Message},source:{error?.Source},stack_trace:{error?.StackTrace},tartget_site:{error?.TargetSite}", errorPath + DateTime.Now.ToString("yyMMdd") + ".log", level, maxLength, isExtension, extension, true, asyn);
         

        }

        /// <summary>
        /// 写入日志[Path] 
        /// </summary>
        /// <param name="log">日志内容</param>
        /// <param name="maxLength">写入文件限制长度(默认)</param>
        /// <param name="isExtension">是否扩展文件(默认)</param>
        /// <param name="extension">扩展文件名简称[上标]example:log1</param>
        /// <param name="istimestamp">是否保存时间详细</param>
        /// <param name="level">日志等级，根据OutLogLevel配置确定是否写入。例OutLogLevel等级为debug 那么所有的日志都会被写入。</param>
        public void WriteLogConsole(string log, LogLevel level = LogLevel.Debug, long maxLength = 1024 * 1024 * 5, bool isExtension = true, string extension = "nk", bool istimestamp = true, bool asyn = true)
        {
            // The event fires before level filtering and carries the message without the caller
            // location.
            _eventLogInfo?.Invoke(new LogEntity { level = level, msg = log, timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fffffff") });
            StackFrame sf = new StackTrace(true).GetFrame(1);
            string filename_line = string.Format("file:{0},line:{1}",System.IO.Path.GetFileName(sf.GetFileName()), sf.GetFileLineNumber());
            // The location is left out only for Info entries while OutLogLevel is not Debug: with
            // OutLogLevel Info, an Info entry gets none but a Warn entry still does. A space
            // follows the message either way.
            bool IsFileDes = level == LogLevel.Info && OutLogLevel != LogLevel.Debug ? false : true;
          
            WriteLogBasicAsyn(log +" "+(IsFileDes && IsOutFileDes? filename_line : ""), Path, level, maxLength, isExtension, extension, istimestamp, asyn);
        }
        /// <summary>
        /// 写入日志[path] 
        /// </summary>
        /// <param name="log">日志内容</param>
        /// <param name="path">日志路径</param>
        /// <param name="maxLength">写入文件限制长度(默认)</param>
        /// <param name="isExtension">是否扩展文件(默认)</param>
        /// <param name="extension">扩展文件名简称[上标]example:log1</param>
        /// <param name="istimestamp">是否保存时间详细</param>
        /// <param name="level">日志等级，根据OutLogLevel配置确定是否写入。例OutLogLevel等级为debug 那么所有的日志都会被写入。</param>
        public static void WriteLogConsole(string log,string path, LogLevel level = LogLevel.Debug, long maxLength = 1024 * 1024 * 5, bool isExtension = true, string extension = "nk", bool istimestamp = true, bool asyn = true)
        {
            _eventLogInfo?.Invoke(new LogEntity { level = level, msg = log, timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fffffff") });
            StackFrame sf = new StackTrace(true).GetFrame(1);

            string filename_line = string.Format("file:{0},line:{1}",System.IO.Path.GetFileName(sf.GetFileName()), sf.GetFileLineNumber());
          
            bool IsFileDes = level == LogLevel.Info && OutLogLevel != LogLevel.Debug ? false : true;
            WriteLogBasicAsyn(log + " " + (IsFileDes && IsOutFileDes ? filename_line : ""), path, level, maxLength, isExtension, extension, istimestamp, asyn);
        }


        /// <summary>
        /// 写入日志[Path] 
        /// </summary>
        /// <param name="log">日志内容</param>
        /// <param name="maxLength">写入文件限制长度(默认)</param>
        /// <param name="isExtension">是否扩展文件(默认)</param>
        /// <param name="extension">扩展文件名简称[上标]example:log1</param>
        /// <param name="istimestamp">是否保存时间详细</param>
        /// <param name="level">日志等级，根据OutLogLevel配置确定是否写入。例OutLogLevel等级为debug 那么所有的日志都会被写入。</param>
        public void WriteLog(string log, LogLevel level = LogLevel.Debug, long maxLength = 1024 * 1024 * 5, bool isExtension = true, string extension = "nk", bool istimestamp = true, bool asyn = true)
        {
            // Same formatting as WriteLogConsole, without raising EventLogInfo.
            StackFrame sf = new StackTrace(true).GetFrame(1);
            //获取文件名
            string filename_line = string.Format("file:{0},line:{1}",System.IO.Path.GetFileName(sf.GetFileName()), sf.GetFileLineNumber());

            bool IsFileDes = level == LogLevel.Info && OutLogLevel != LogLevel.Debug ? false : true;
            WriteLogBasicAsyn(log + " " + (IsFileDes && IsOutFileDes ? filename_line : ""), Path, level, maxLength, isExtension, extension, istimestamp, asyn);

        }
        /// <summary>
        /// 写入日志[path] 
        /// </summary>
        /// <param name="log">日志内容</param>
        /// <param name="path">日志路径</param>
        /// <param name="maxLength">写入文件限制长度(默认)</param>
        /// <param name="isExtension">是否扩展文件(默认)</param>
        /// <param name="extension">扩展文件名简称[上标]example:log1</param>
        /// <param name="istimestamp">是否保存时间详细</param>
        /// <param name="level">日志等级，根据OutLogLevel配置确定是否写入。例OutLogLevel等级为debug 那么所有的日志都会被写入。</param>
        public static void WriteLog(string log, string path, LogLevel level = LogLevel.Debug, long maxLength = 1024 * 1024 * 5, bool isExtension = true, string extension = "nk", bool istimestamp = true, bool asyn = true)
        {
            StackFrame sf = new StackTrace(true).GetFrame(1);
            string filename_line = string.Format("file:{0},line:{1}",System.IO.Path.GetFileName(sf.GetFileName()), sf.GetFileLineNumber());

            bool IsFileDes = level == LogLevel.Info && OutLogLevel != LogLevel.Debug ? false : true;
            WriteLogBasicAsyn(log + " " + (IsFileDes && IsOutFileDes ? filename_line : ""), path, level, maxLength, isExtension, extension, istimestamp, asyn);

        }

        /// <summary>
        /// Synchronous writer behind both the direct and the queued path: it resolves the target
        /// file, applies rollover and appends one block, opening and closing the file for each
        /// entry and sharing it for read and write.
        /// </summary>
        private static void WriteLogBasic(string meg_p, string path_p, LogLevel level_p = LogLevel.Debug, long maxLength_p = 1024 * 1024 * 5, bool isExtension_p = true, string extension_p = "nk", bool istimestamp_p = true)
        {
            {
                string meg = meg_p,
                 path = path_p,
                 extension = extension_p;

                LogLevel level = level_p;
                long maxLength = maxLength_p;
                bool isExtension = isExtension_p,
                    istimestamp = istimestamp_p
                    ;
                string extensionCount = "";
                // For an existing file with rollover on, writing moves to the highest-numbered
                // sibling, continuing where the last rollover left off.
                if (File.Exists(path))
                {
                    if (isExtension)
                    {
                        var subs = Directory.GetFiles(System.IO.Path.GetDirectoryName(path) + "\\", "*" + System.IO.Path.GetExtension(path), SearchOption.TopDirectoryOnly)
                            .ToList().Select(System.IO.Path.GetFileNameWithoutExtension).ToList();
                        // Searched only when the folder holds more than one file with this
                        // extension; sortedNames always contains at least the existing file
                        // itself, so Last() has an element.
                        if (subs.Count() > 1)
                        {
                            string baseName = System.IO.Path.GetFileNameWithoutExtension(path);
                            // Each name is split at its last occurrence of the extension text: for
                            // a day stamp D and extension nk, Dnk3 sorts as 3 and plain D as -1,
                            // first. extension acts as a regular-expression pattern, and a suffix
                            // that is not a number makes int.Parse throw, so the entry is not
                            // written.
                            var sortedNames = subs.Where(x => x.StartsWith(baseName)).OrderBy(elog =>
                            {
                                string[] logt = Regex.Split(elog, extension, RegexOptions.RightToLeft); ;
                                if (logt.Length <= 1)
                                    return -1;
                                return int.Parse(logt[1]);
                            }).ToList();

                            path = System.IO.Path.GetDirectoryName(path) + "\\" + sortedNames.Last() + System.IO.Path.GetExtension(path);
                            var slogs = Regex.Split(sortedNames.Last(), extension, RegexOptions.RightToLeft);
                            // extensionCount holds the current suffix number, or stays empty for
                            // the unsuffixed file, and sets the next rollover name.
                            extensionCount = slogs.Length > 1 &&int.Parse(slogs[1])>0? slogs[1] : "";
                        }
                    }
                }
                else
                {
                    // A missing path with no extension is taken as a folder: it is created and the
                    // call repeats with that folder's yyMMdd.log inside it.
                    if (string.IsNullOrWhiteSpace(System.IO.Path.GetExtension(path)))
                    {

                        if (!new DirectoryInfo(path).Exists)
                        {
                            Directory.CreateDirectory(new DirectoryInfo(path).FullName + "\\");
                        }
                        WriteLogBasic(meg_p, path+  "\\" + DateTime.Now.ToString("yyMMdd") + ".log" , level_p, maxLength, isExtension, extension, istimestamp);
                        return;
                    }
                    // Otherwise only the parent folder is created; File.Open below creates the
                    // file.
                    DirectoryInfo di = new FileInfo(path).Directory;
                    if (!di.Exists)
                        di.Create();
                }
                FileStream fs = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                // Once the chosen file reaches maxLength the entry goes to the next numbered file:
                // a full D.log leads to Dnk1.log, a full Dnk2.log to Dnk3.log. The new file is not
                // checked against the limit, and with isExtension false no rollover happens at
                // all.
                if (isExtension && fs.Length >= maxLength)
                {
                    fs.Close();
                    var logt =  Regex.Split(System.IO.Path.GetFileNameWithoutExtension(path), extension, RegexOptions.RightToLeft);
                    fs = File.Open(System.IO.Path.GetDirectoryName(path) + "\\" +logt[0]+ extension + (string.IsNullOrWhiteSpace(extensionCount)? "1": (int.Parse(extensionCount)+1).ToString()) + System.IO.Path.GetExtension(path), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                }

                // OpenOrCreate leaves the position at the start, so seeking to the end makes each
                // entry an append.
                fs.Position = fs.Length;
                StreamWriter sw = new StreamWriter(fs);
                if (istimestamp)
                    sw.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fffffff") + " ");
                sw.Write("[" + Enum.GetName(typeof(LogLevel), level) + "]");
                sw.Write(meg);


                // Each block ends with a line break and a dashed separator line; closing the
                // writer flushes it before the file is released.
                sw.WriteLine("\r\n------------------------");
                sw.Close();
                sw.Dispose();
                fs.Close();
                fs.Dispose();
            }
        }

        /// <summary>
        /// Single entry point for every write: entries below OutLogLevel are dropped, synchronous
        /// ones are written on the calling thread and queued ones wait for the timer. Any exception
        /// here, a synchronous write's included, is swallowed and also clears logTimer.
        /// </summary>
        private static void WriteLogBasicAsyn(string meg_p, string path_p, LogLevel level_p = LogLevel.Debug, long maxLength_p = 1024 * 1024 * 5, bool isExtension_p = true, string extension_p = "nk", bool istimestamp_p = true, bool asyn = true)
        {
            try
            {

                if (level_p < OutLogLevel)
                    return;

                if (asyn)
                {
                    // The entry is queued before the timer is checked, so a drain that is already
                    // pending or running also picks it up.
                    LogPool.Enqueue(new LogStatus() { meg = meg_p, path = path_p, level = level_p, maxLength = maxLength_p, isExtension = isExtension_p, extension = extension_p, istimestamp = istimestamp_p });
                }else
                {
                    WriteLogBasic(meg_p, path_p, level_p, maxLength_p, isExtension_p, extension_p, istimestamp_p);
                    return;
                }



                bool createdNew;
                logtimerlock = new Mutex(false, "logtimer", out createdNew);
                // Only a null logTimer leads to creating a new timer, whatever createdNew returns.
                if (createdNew || logTimer==null)
                {
                    if (logTimer == null)
                    {
                        logTimer = new System.Timers.Timer(500);
                        // AutoReset false makes the timer fire once per Start; the handler
                        // restarts it itself while entries remain.
                        logTimer.AutoReset = false;
                        logTimer.Elapsed += (object o, System.Timers.ElapsedEventArgs s) =>
                        {
                            
                          
                            try
                            {
                                // Drains everything queued, including entries added during the
                                // loop, in FIFO order on a timer thread; a failing entry is
                                // skipped and the rest are still written.
                                while (LogPool.TryDequeue(out LogStatus logStatus))
                                {
                                        try
                                        {
                                            WriteLogBasic(logStatus.meg, logStatus.path, logStatus.level, logStatus.maxLength, logStatus.isExtension, logStatus.extension, logStatus.istimestamp);

                                        }
                                        catch (Exception ex)
                                        {

                                        }
                                }
                                // An empty queue ends the cycle: the timer is disposed and set to
                                // null so the next queued entry starts a new one, while entries
                                // added after the loop restart it instead.
                                if (LogPool.Count <= 0)
                                {
                                    logTimer?.Dispose();
                                    logTimer = null;
                                   
                                }
                                else
                                {
                                    logTimer.Start();
                                }
                            }
                            catch(Exception ex)
                            {
                                logTimer.Start();
                            }

                        };
                        logTimer.Start();
                    }
                }
                logtimerlock?.Close();

            }
            catch (Exception ex)
            {
                logtimerlock?.Close();
             
                logTimer = null;
            }
        }

        /// <summary>
        /// Polls every 500 ms until the queue is empty. An entry leaves the queue before it is
        /// written, so the last one may still be in WriteLogBasic when this returns; synchronous
        /// writes are not tracked.
        /// </summary>
        public static void WaitLogWriteEnd()
        {
            try
            {
                while (LogPool.Any())
                {
                    Thread.Sleep(500);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns the field's Description attributes, an empty array when it has none, and null
        /// for a null field.
        /// </summary>
        public static DescriptionAttribute[] GetDescriptAttr(FieldInfo fieldInfo)
        {
            if (fieldInfo != null)
            {
                return (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);

            }
            return null;
        }

        /// <summary>
        /// Fields carrying a Description attribute match only on their first description, the
        /// others only on their field name; matching is case-sensitive and the first hit in field
        /// order wins.
        /// </summary>
        public static T GetEnumName<T>(string description)
        {
            foreach (FieldInfo field in typeof(T).GetFields())
            {
                DescriptionAttribute[] arrDesc = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (arrDesc != null && arrDesc.Length > 0)
                {
                    if (arrDesc[0].Description == description)
                    {
                        return (T)field.GetValue(null);
                    }


                }
                else
                {
                    if (field.Name == description)
                    {
                        return (T)field.GetValue(null);
                    }

                }

            }
            throw new ArgumentException(string.Format("{0} 未能找到对应的枚举.", description), "Description");
        }

        /// <summary>
        /// Launches bisvr.exe from workdir without a window, passing the info serialized with
        /// Formatting.None, UTF-8 encoded and then Base64 so it travels as one argument free of
        /// spaces and quotes. It waits at most two seconds, and disposing the Process object does
        /// not stop the child; any failure is reported through ErrorHelper.ErrorPutting as an
        /// error.
        /// </summary>
        public static void PostBILog(BIUpdateInfo info,string workdir)
        {
            try
            {
                using Process p = new Process();
                p.StartInfo.WorkingDirectory = workdir ?? "";
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.EnableRaisingEvents = true;
                p.StartInfo.FileName = workdir + @"\bisvr.exe";
                p.StartInfo.Arguments = "-e app_update -p " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(SerializationHelper.GetSerialization(info,Formatting.None)))+ " -d 1";
             
                p.Start();
                p.WaitForExit(2000);
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, "downloadDradeVo", GlobalErrorType.error);
            }

        }
    }
}
