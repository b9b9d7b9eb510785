/*
 * Starts the WPF app by hand. Main returns before any App is built when
 * MutexHelper.SingletonPattern returns true. Otherwise it builds App, loads its XAML and runs it,
 * and on exit turns the main view model's UnInstall flag into the process exit code.
 */
using System;
using System.Windows;
using opaccelerlib;
using Serilog;
using CommunityToolkit.Mvvm;
using Serilog.Core;
using Serilog.Events;
using CommunityToolkit.Mvvm.Messaging;
using System.Windows.Interop;

namespace custom_uninstall
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public App() 
        {
            DispatcherHelper.Initialize();
        } 
    }

    // Entry point
    class EntryPoint
    {
        public static Serilog.Core.LoggingLevelSwitch LogSwitch = new Serilog.Core.LoggingLevelSwitch
        {
            MinimumLevel = LogEventLevel.Information
        };


        [STAThread]
        public static void Main(string[] args)
        {
            if (MutexHelper.SingletonPattern("uninstall_dradevo"))
                return;

            App app = new App();
            app.InitializeComponent();
            app.Exit += (o, s) => 
            { 
                // IsInit guards the read of MainWinVM. When it is false, the exit code is left
                // untouched; otherwise the code is 0 when UnInstall is true and 1 when it is
                // false.
                if(MVVM.ViewModelLocator.IsInit)
                    Environment.ExitCode = MVVM.ViewModelLocator.MainWinVM.UnInstall ? 0 : 1;
            };
            app.Run();
        }
    }
}
