using Alampy.ManagedMmkv;
using opaccelerlib;
using opaccelerlib.NetService;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Windows;

namespace custom_uninstall
{
    internal class EntryPoing
    {
        public static LoggingLevelSwitch LogSwitch = new(LogEventLevel.Information);

        /// <summary>
        /// WPF needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // MMKV must be initialised with its root folder before any instance is requested.
            Mmkv.Init(AppHelper.GetConfigPath());
            OPNetGlobalSetting.SetMmkv(Mmkv.Default(mode: MmkvMode.MultiProcess));

            var app = new App();
            // Loads App.xaml, whose StartupUri makes Run open MainWindow.
            app.InitializeComponent();

            app.Exit += (o, s) =>
            {
                // If the locator never initialised, the exit code is left unchanged.
                if (MVVM.ViewModelLocator.IsInit)
                    Environment.ExitCode = MVVM.ViewModelLocator.MainWinVM.UnInstall ? 0 : 1;
            };

            app.Run();
        }
    }
}
