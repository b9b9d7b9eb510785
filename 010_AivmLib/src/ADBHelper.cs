using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Serilog;

namespace AivmLib
{
    /// <summary>
    /// The Android debug bridge that ships beside the client and talks to the VM.
    /// </summary>
    public class ADBHelper
    {
        public static ADBHelper Instance { get; } = new ADBHelper();

        public static string AdbPath => Path.Combine(AppContext.BaseDirectory, "adb.exe");

        /// <summary>
        /// Runs adb with the arguments against the VM and gives what it printed: "" when the client's adb is not there
        /// or fails.
        /// </summary>
        public string Run(string args)
        {
            if (!File.Exists(AdbPath)) return "";
            try
            {
                using var adb = Process.Start(new ProcessStartInfo(AdbPath, args) { CreateNoWindow = true, UseShellExecute = false, RedirectStandardOutput = true });
                var output = adb.StandardOutput.ReadToEnd();
                adb.WaitForExit(10000);
                return output;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "adb " + args);
                return "";
            }
        }

        /// <summary>
        /// Stops the debug bridge's server ("adb kill-server"), so that it holds no file of the VM or the install
        /// folder open; nothing to do when the client's adb is not there.
        /// </summary>
        public Task ReleaseADB()
        {
            return Task.Run(() =>
            {
                if (!File.Exists(AdbPath)) return;
                try
                {
                    using var adb = Process.Start(new ProcessStartInfo(AdbPath, "kill-server") { CreateNoWindow = true, UseShellExecute = false });
                    adb.WaitForExit(10000);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "adb kill-server");
                }
            });
        }
    }
}
