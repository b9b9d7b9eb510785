/*
 * Starts the updater process: it registers the entry assembly, resets the run log, then leaves at
 * once if another instance holds the single-instance guard. With exactly one argument it
 * deserializes an UpdaterModel, Base64-decodes its installer URL, install path and temp path, and
 * messages any running "op" process from that same folder through the window handle in Handel. It
 * then copies the model's fields onto ViewModelLocator.Main. A missing URL, a missing install path
 * or a drive-root install path ends Main before any window appears; otherwise it builds App and
 * runs the WPF message loop on this thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using updater;
using updater.Model;
using updater.Tools;
using update;
using System.Reflection;
using update.ViewModel;

namespace update
{
    class EntryPoint
    {
        private const string Unique = "{59E7DCAD-8C95-4F81-B4E1-BE73BB896051}";


        /// <summary>
        /// WPF needs an STA thread, and App is run from this custom Main, so the attribute belongs
        /// here.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Called before GetConfigPath, so the path lookup runs with the entry assembly already
            // set.
            Tools.ConfigHelper.SetCurrentAssembly(Assembly.GetEntryAssembly());

            var rootPath = Tools.ConfigHelper.GetConfigPath(true);

            var localLogPath = rootPath + "\\update.log";

            // Removing the previous log gives each run a fresh file; a failed delete, such as on a
            // locked file, is ignored.
            try
            {

                if (File.Exists(localLogPath))
                {
                    File.Delete(localLogPath);
                }
            }
            catch
            {

            }
            // 1024 * 1024 * 5 evaluates to 5,242,880, the value passed to every log call in this
            // file.
            Tools.LogHelper.WriteLog("start upload", localLogPath, Tools.LogLevel.Info, 1024 * 1024 * 5, true, "nk", true);
            // Queued entries are written by a timer; every return below still waits for them.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Tools.LogHelper.WaitLogWriteEnd();

            var errLogRootPath = rootPath + "\\updater_error\\";

            var error = new Tools.ErrorHelper(errLogRootPath, true, true, 1024 * 1024 * 5);

            Tools.LogHelper.SetLogLevel(Tools.LogLevel.Info);

            // When the guard reports another instance under this key, the process ends without
            // reading the arguments.
            if (MutexHelper.SingletonPattern(Unique))
            {
                return;
            }

            // Any other argument count, including none, skips the whole block, so Main returns
            // without showing a window.
            if (args != null && args.Length == 1)
            {
                // The model's URL and path fields hold Base64 text of UTF-8 bytes, so a field of
                // "YQ==" decodes to "a".
                var udModel = SerializationHelper.ScriptDeserialize<UpdaterModel>(args[0]);

                var url = Encoding.UTF8.GetString(Convert.FromBase64String(udModel.InstallerURL));
                var installPath = Encoding.UTF8.GetString(Convert.FromBase64String(udModel.InstallPath));
                var tempUpdatePath = Encoding.UTF8.GetString(Convert.FromBase64String(udModel.TempUpdatePath));

                var patchUrl = udModel.GetRealPatchUrl();

                // Image URLs are joined one per line only for the log; a null or empty list logs
                // as "".
                string imageUrl = udModel.Images?.Any() == true ? string.Join(Environment.NewLine, udModel.Images) : "";

                Tools.LogHelper.WriteLog($"url->{url} install path->{installPath} temp update path->{tempUpdatePath}  patch url->{patchUrl} images url ->{imageUrl}", localLogPath, Tools.LogLevel.Info, 1024 * 1024 * 5, true, "nk", true);

                // An "op" process matches only when its executable folder equals the install path
                // after GetFullPath normalization. Message 0x80F3 is sent only when Handel parses
                // as a positive number that still names a window.
                Process.GetProcessesByName("op").ToList().ForEach((Process op) =>
                {

                    // Reading MainModule can throw for processes this one cannot inspect; the
                    // empty catch skips that process and goes on to the next.
                    try
                    {
                        var dir = Path.GetDirectoryName(op.MainModule.FileName);


                        if (Path.GetFullPath(dir) == Path.GetFullPath(installPath))
                        {

                            Tools.LogHelper.WriteLog($"found isntall path exe is run path ->{dir} ", localLogPath, Tools.LogLevel.Info, 1024 * 1024 * 5, true, "nk", true);
                            if (!string.IsNullOrWhiteSpace(udModel.Handel) && long.TryParse(udModel.Handel, out long hwnd) && hwnd > 0)
                            {
                                if (WinApiHelper.IsWindow((IntPtr)hwnd))
                                {
                                    WinApiHelper.SendMessage((IntPtr)hwnd, 0x80F3u, IntPtr.Zero, IntPtr.Zero);

                                    // GetLastError is read right after SendMessage, so the logged
                                    // code belongs to that call.
                                    int errorCode = WinApiHelper.GetLastError();
                                    Tools.LogHelper.WriteLog($"send msg close app err code code ->{errorCode}", localLogPath, Tools.LogLevel.Info, 1024 * 1024 * 5, true, "nk", true);
                                }
                                else
                                {
                                    Tools.LogHelper.WriteLog($"op handel closed", localLogPath, Tools.LogLevel.Info, 1024 * 1024 * 5, true, "nk", true);
                                }
                            }   
                        }
                    }
                    catch
                    {

                    }
                });

                // InstallerURL is assigned before the check, so validation reads it back from the
                // view model; relative forms pass too because of UriKind.RelativeOrAbsolute.
                ViewModelLocator.Initialize();
                ViewModelLocator.Main.InstallerURL = url;
                if (string.IsNullOrEmpty(ViewModelLocator.Main.InstallerURL) || !Uri.IsWellFormedUriString(ViewModelLocator.Main.InstallerURL, UriKind.RelativeOrAbsolute))
                {
                    Tools.LogHelper.WriteErrorLog(new Exception("not found download path"), Tools.LogLevel.Error, 1024 * 1024 * 5, true, "nk", errLogRootPath);
                    return;
                }

                ViewModelLocator.Main.CurrentUpdater = udModel;

                ViewModelLocator.Main.AppName =udModel.AppName;

                if (!string.IsNullOrWhiteSpace(udModel.ProductName))
                {
                    ViewModelLocator.Main.ProductName =udModel.ProductName;
                }

                var messageStr = udModel.UpdateStr;

                ViewModelLocator.Main.Version = udModel.VerStr;

                ViewModelLocator.Main.TempUpdatePath = tempUpdatePath;

                ViewModelLocator.Main.UID =udModel.UID;


                ViewModelLocator.Main.InstallPath = installPath;

                ViewModelLocator.Main.InstallerCheckSum =udModel.InstallerCheckSum;

                // A null image list becomes an empty collection, so this property is never left
                // null.
                ViewModelLocator.Main.ImageUrlItems = new System.Collections.ObjectModel.ObservableCollection<string>(udModel.Images??new List<string>());

                if (string.IsNullOrEmpty(ViewModelLocator.Main.InstallPath))
                {
                    Tools.LogHelper.WriteErrorLog(new Exception("not found install path"), Tools.LogLevel.Error, 1024 * 1024 * 5, true, "nk", errLogRootPath);
                    return;
                }


                try
                {
                    var pDir = new DirectoryInfo(ViewModelLocator.Main.InstallPath);

                    // A drive root such as "C:\" has no Parent, so a root install folder is
                    // refused with a message box.
                    if (pDir.Parent == null)
                    {
                        MessageBox.Show("安装目录不能正常使用.");
                        Tools.LogHelper.WriteErrorLog(new Exception("install path err"), Tools.LogLevel.Error, 1024 * 1024 * 5, true, "nk", errLogRootPath);
                        return;
                    }

                }
                catch (Exception ex)
                {

                    Tools.ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name);
                    return;
                }

                // Splitting only on "\r\n" with StringSplitOptions.None keeps empty entries, so
                // "a\r\n\r\nb" gives "a", "", "b".
                ViewModelLocator.Main.UpdateMessages = new System.Collections.ObjectModel.ObservableCollection<string>(messageStr.Split(new string[] { "\r\n" }, System.StringSplitOptions.None));

                // App is created only after every view model field above is set; Run blocks until
                // the application shuts down.
                var app = new App();
                app.InitializeComponent();
                app.Run();
            }
        }
    }
}
