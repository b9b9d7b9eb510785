using Alampy.ManagedMmkv;
using op.OPWIN;
using opaccelerlib;
using opaccelerlib.NetService;
using Serilog;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace op
{
    /// <summary>
    /// The client's start: the splash shows while the settings store is opened, then the main window follows
    /// (or, when that fails, the program ends). The API server's address comes from OP_API_URL.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "log-.txt"), rollingInterval: RollingInterval.Day)
                .CreateLogger();
            var app = new App();
            DispatcherHelper.Initialize();
            app.Startup += (s, e) =>
            {
                var splash = new SplashScreenWin();
                splash.Show();
                Task.Run(() =>
                {
                    var start = false;
                    try
                    {
                        Mmkv.Init(AppHelper.GetConfigPath());
                        OPNetGlobalSetting.SetMmkv(Mmkv.Default(MmkvMode.MultiProcess, "app"));
                        start = true;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "start");
                    }
                    splash.CloseSplashScreenWin(start);
                });
            };
            app.Exit += (s, e) => Log.CloseAndFlush();
            app.Run();
        }
    }
}
