/*
 * Installs process-wide handlers for unhandled exceptions from the AppDomain, the task scheduler
 * and the WPF dispatcher, logs them through a static LogHelper and forwards them to subscribers.
 * Constructing an instance prepares the error and dump folders, sets the static logging options
 * and attaches that instance's handlers; Dispose detaches them. Static ErrorWrite, ErrorPutting
 * and SqlErrorPutting let other code report errors through the same log and events without an
 * instance. ErrorLog and the log settings are static, so each new instance replaces them for every
 * handler already attached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using updater.Model;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using System.Configuration;
namespace update.Tools
{
    public class ErrorHelper : IDisposable
    {
        /// <summary>
        /// Until a constructor replaces it this LogHelper has no Path, so ErrorWrite without
        /// errorPath writes to a file named only by the yyMMdd stamp, relative to the current
        /// directory.
        /// </summary>
        private static LogHelper ErrorLog { get; set; } = new LogHelper();
        private static int LogMax { get; set; } = 1024 * 1024 * 5;
        private static bool IsExtension { get; set; } = true;
        private static string Extension { get; set; } = "nk";

        private static string DumpLog { get; set; }
        public static bool IsWriteLog { get; set; }

        /// <summary>
        /// Both folder paths end with a separator because LogHelper appends the file name directly;
        /// the deletions run on background tasks that share one pair of result lists, so the
        /// constructor returns, and logging may start, before they finish.
        /// </summary>
        public ErrorHelper(bool clearlog=false, bool islog = false, int logMax = 1024 * 1024 * 5, bool isExtension = true, string extension = "nk",bool ischeckruntime=false)
        {
            {
                ErrorLog = new LogHelper(Directory.GetCurrentDirectory() + "\\error\\");
                DumpLog = Directory.GetCurrentDirectory() + "\\dump\\";
                List<string> del_errs = new List<string>();
                List<string> action_logs = new List<string>();
                if (clearlog)
                {
                    Task.Factory.StartNew(() => { DirectoryHelper.DeleteFolder(ErrorLog.Path, ref del_errs, ref action_logs); });

                }
                // The dump folder is created when missing and otherwise handed to
                // DirectoryHelper.DeleteFolder in the background; the error folder goes there only
                // when clearlog is set.
                if (!Directory.Exists(DumpLog))
                    Directory.CreateDirectory(DumpLog);
                else
                {
                    Task.Factory.StartNew(() => { DirectoryHelper.DeleteFolder(DumpLog, ref del_errs, ref action_logs); });
                }
            }
            IsWriteLog = islog;
            LogMax = logMax;
            IsExtension = isExtension;
            Extension = extension;
            if (ischeckruntime)
            {
                // An empty runtime section in the executable's config file is filled with
                // legacyUnhandledExceptionPolicy enabled and saved; under that .NET Framework
                // setting an unhandled exception on a background thread does not end the process,
                // and since the runtime reads it at startup it applies from the next launch.
                var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (string.IsNullOrEmpty(config.GetSection("runtime").SectionInformation.GetRawXml()))
                {
                    config.GetSection("runtime").SectionInformation.SetRawXml ("<runtime >\r\n <legacyUnhandledExceptionPolicy enabled =\"true\"/>\r\n</runtime>");
                    config.Save();
                }
                    ConfigurationManager.RefreshSection("runtime");
                
            }
              
            // Handlers are attached on every construction, so two live instances both log and
            // report each exception; Dispose removes only this instance's handlers.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            if (Application.Current != null)
            {
                Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException; ;
            }
                

        }
        public static string GetMethod()
        {
            StackTrace stackTrace = new StackTrace();
            return stackTrace.GetFrame(1).GetMethod().Name;
        }

        /// <summary>
        /// Runs the main constructor first with the default folders and options, then points the
        /// shared ErrorLog at logPath, which LogHelper creates if missing; WriteErrorLog appends
        /// the yyMMdd.log name straight onto logPath, so it should end with a separator.
        /// </summary>
        public ErrorHelper( string logPath, bool clearlog,bool islog = false, int logMax = 1024 * 1024 * 5):this(clearlog,islog,logMax,true,"nk",false)
        {
         
            ErrorLog = new LogHelper(logPath);
        }
        /// <summary>
        /// Writes regardless of IsWriteLog and raises no event; the entry is queued for the timer
        /// writer, as WriteError defaults to asynchronous.
        /// </summary>
        public static void ErrorWrite(Exception ex, long maxLength = 1024 * 1024 * 5, bool isExtension = true, string extension = "nk", string errorPath = null)
        {
          
            ErrorLog.WriteError(ex, LogLevel.Error,maxLength, isExtension, extension, errorPath);
        }

        private  void ApplicationWinform_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
             if (IsWriteLog)
                 ErrorLog.WriteError(e.Exception, LogLevel.Error, LogMax, IsExtension, Extension);
            _eventDllErrorInform?.Invoke(e.Exception, MethodBase.GetCurrentMethod().Name, GlobalErrorType.error);
            _eventErrorInform?.Invoke(this, new ErrorArgs { Error = e.Exception.InnerException==null? e.Exception: e.Exception.InnerException, MethodName = MethodBase.GetCurrentMethod().Name, ErrorType = GlobalErrorType.error });
        }
        /// <summary>
        /// Each inner exception of the aggregate is handled on its own and written with asyn false,
        /// so it reaches the file before the handler returns; EventErrorInform gets its inner
        /// exception when there is one, EventDllErrorInform the exception itself.
        /// </summary>
        private  void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {

            foreach (Exception item in e.Exception.InnerExceptions)
            {
                if (IsWriteLog)
                    ErrorLog.WriteError(item, LogLevel.Error, LogMax, IsExtension, Extension, ErrorLog.Path, false);
                _eventDllErrorInform?.Invoke(item, MethodBase.GetCurrentMethod().Name, GlobalErrorType.error);
                _eventErrorInform?.Invoke(this, new ErrorArgs { Error = item.InnerException == null ? item : item.InnerException, MethodName = MethodBase.GetCurrentMethod().Name, ErrorType = GlobalErrorType.error });
            }
        }

        /// <summary>
        /// Setting Handled keeps WPF from treating the exception as fatal, so the dispatcher keeps
        /// running and the application stays up.
        /// </summary>
        private  void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            if (IsWriteLog)
                ErrorLog.WriteError(e.Exception,LogLevel.Error , LogMax, IsExtension, Extension, ErrorLog.Path, false);
            _eventDllErrorInform?.Invoke(e.Exception, MethodBase.GetCurrentMethod().Name, GlobalErrorType.error);
            _eventErrorInform?.Invoke(this, new ErrorArgs { Error = e.Exception.InnerException == null ? e.Exception : e.Exception.InnerException, MethodName = MethodBase.GetCurrentMethod().Name, ErrorType = GlobalErrorType.error });
        }
        /// <summary>
        /// Takes System.UnhandledExceptionEventArgs by full name because update.Tools declares its
        /// own class of that name. ExceptionObject is typed object, so its ToString text is wrapped
        /// in a new Exception for each of the three calls, and this entry is written even when
        /// IsWriteLog is false.
        /// </summary>
        private  void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            ErrorLog.WriteError(new Exception(e.ExceptionObject?.ToString()), LogLevel.Error, LogMax, IsExtension, Extension, ErrorLog.Path, false);
            _eventDllErrorInform?.Invoke(new Exception(e.ExceptionObject?.ToString()), MethodBase.GetCurrentMethod().Name, GlobalErrorType.error);
            _eventErrorInform?.Invoke(this, new ErrorArgs { Error =new Exception(e.ExceptionObject?.ToString()), MethodName = MethodBase.GetCurrentMethod().Name, ErrorType = GlobalErrorType.error });
        }



        public delegate void ErrorInform(Exception error, string name, GlobalErrorType errorType);

        private static event ErrorInform _eventDllErrorInform;
        public static  event ErrorInform EventDllErrorInform
        {
            add
            {
                if (value != null)
                {
                    _eventDllErrorInform += value;
                }
            }
            remove
            {
                if (_eventDllErrorInform == null)
                    return;
                if (value != null)
                {
                    _eventDllErrorInform -= value;
                }
            }
        }
        /// <summary>
        /// Raises EventDllErrorInform only when isPutError is set and logs only when IsWriteLog is
        /// set, warnings as Warn and all else as Error. The log text joins name, message, type
        /// name, stack trace, target-site attributes and inner exception with no separators; error
        /// must not be null when logging, as error.Message is read directly.
        /// </summary>
        public static void ErrorPutting(Exception error, string name, GlobalErrorType errorType = GlobalErrorType.warning,bool isPutError=true)
        {
            if(isPutError)
                _eventDllErrorInform?.Invoke(error, name, errorType);
            if (IsWriteLog)
                ErrorLog.WriteError(new Exception(string.Format("{0}{1}{2}{3}{4}{5}", name, error.Message, error.GetType().Name, error?.StackTrace, error.TargetSite?.Attributes, error.InnerException)),errorType==GlobalErrorType.warning? LogLevel.Warn: LogLevel.Error, LogMax, IsExtension, Extension);
        }
        public delegate void SqlErrorInform(Exception error, object commandParameters);
        private static event SqlErrorInform _eventSqlErrorInform;
        public static event SqlErrorInform EventSqlErrorInform
        {
            add
            {
                if (value != null)
                {
                    _eventSqlErrorInform += value;
                }
            }
            remove
            {
                if (_eventSqlErrorInform == null)
                    return;
                if (value != null)
                {
                    _eventSqlErrorInform -= value;
                }
            }
        }

        public class ErrorArgs : EventArgs
        {
            public Exception Error { get; set; }
            public string MethodName { get; set; }

            public GlobalErrorType ErrorType { get; set; }
        }
        /// <summary>
        /// Unlike the static events this one belongs to each instance, so listeners receive only
        /// exceptions caught by the handlers of the instance they subscribed to.
        /// </summary>
        protected EventHandler<ErrorArgs> _eventErrorInform;
        public event EventHandler<ErrorArgs> EventErrorInform
        {
            add
            {
                _eventErrorInform += value;
            }
            remove
            {
                _eventErrorInform -= value;
            }
        }

        /// <summary>
        /// Only raises EventSqlErrorInform; nothing is logged.
        /// </summary>
        public static void SqlErrorPutting(Exception error, object commandParameters)
        {
            _eventSqlErrorInform?.Invoke(error, commandParameters);
        }

        private bool disposedValue;

        /// <summary>
        /// disposedValue makes a repeated call do nothing; only the disposing path detaches the
        /// handlers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Detaches the handlers this instance attached to the AppDomain, the task
                    // scheduler and the WPF dispatcher.
                    AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
                    TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;
                    if (Application.Current != null)
                        Application.Current.DispatcherUnhandledException -= Current_DispatcherUnhandledException;
                }

                disposedValue = true;
            }
        } 
        public void Dispose()
        {
            Dispose(disposing: true);

        }
    }
}
