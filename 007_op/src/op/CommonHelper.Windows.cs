using Microsoft.Win32;
using op.MVVM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace op
{
    public partial class CommonHelper
    {
        private static readonly string[] UninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
        };

        /// <summary>
        /// Finds which launchers of the download dialog (PlatformLists) are installed, those whose name an installed
        /// program's name (the machine's or the user's uninstall list) holds, and puts their GameIds in its Platforms.
        /// </summary>
        public Task IsInstallPcPlat()
        {
            return Task.Run(() =>
            {
                var installed = new List<string>();
                foreach (var root in new[] { Registry.LocalMachine, Registry.CurrentUser })
                {
                    foreach (var path in UninstallKeys)
                    {
                        using var key = root.OpenSubKey(path);
                        foreach (var name in key?.GetSubKeyNames() ?? Array.Empty<string>())
                        {
                            using var app = key.OpenSubKey(name);
                            if (app?.GetValue("DisplayName") is string display)
                                installed.Add(display);
                        }
                    }
                }
                var vm = ViewModelLocator.PCGameDownloadChoiceVM;
                vm.Platforms = vm.PlatformLists
                    .Where(p => !string.IsNullOrWhiteSpace(p.Name) && installed.Any(d => d.Contains(p.Name, StringComparison.OrdinalIgnoreCase)))
                    .Select(p => p.GameId).ToList();
            });
        }

        /// <summary>
        /// Puts a shortcut named name on the user's desktop to target (relative to workDir), started in workDir.
        /// </summary>
        public void CreateDesktopShortcut(string name, string target, string workDir)
        {
            var link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), name + ".lnk");
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            var shortcut = shell.CreateShortcut(link);
            shortcut.TargetPath = Path.Combine(workDir, target);
            shortcut.WorkingDirectory = workDir;
            shortcut.Save();
        }
    }
}
