using Newtonsoft.Json.Linq;
using opaccelerlib.Extension;
using Serilog;
using System;
using System.IO;
using System.IO.Compression;

namespace op
{
    /// <summary>
    /// What the download dialog needs beside the download: sizes, speeds and times as the user reads them, the free
    /// space of a drive, and unpacking a game's zip with the desktop shortcut it asks for (CommonHelper.Windows.cs has
    /// the parts that need Windows).
    /// </summary>
    public partial class CommonHelper
    {
        public static CommonHelper Instance { get; } = new CommonHelper();

        /// <summary>
        /// 1536 → "1.50KB": the largest unit that keeps the number at 1 or more (whole bytes, as GetByteUnit counts).
        /// </summary>
        public static string FormatBytes(double bytes)
        {
            var (value, unit) = ((long)bytes).GetByteUnit();
            return value.ToString("F2") + unit;
        }

        public static string GetSizeMB(double bytes)
        {
            return (bytes / 1048576).ToString("F2") + "MB";
        }

        /// <summary>
        /// Seconds as "hh:mm:ss", hours going past 24.
        /// </summary>
        public static string FormatTime(double seconds)
        {
            var time = TimeSpan.FromSeconds(Math.Max(0, Math.Round(seconds)));
            return $"{(int)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}";
        }

        /// <summary>
        /// Free bytes of the drive ("C", "C:\"); 0 when it is not ready or not a drive.
        /// </summary>
        public long GetAvailableFreeSpaceOnDisk(string drive)
        {
            try
            {
                var info = new DriveInfo(drive);
                return info.IsReady ? info.AvailableFreeSpace : 0;
            }
            catch (ArgumentException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Unpacks the zip into the folder (made when missing), replacing files there; false when it cannot.
        /// </summary>
        public bool UnpackFiles(string zip, string dir)
        {
            try
            {
                ZipFile.ExtractToDirectory(zip, dir, true);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"unpack {zip}");
                return false;
            }
        }

        /// <summary>
        /// The desktop shortcut an unpacked game asks for in its op_install.json, {"launcher": {"shortcuts_name",
        /// "path"}}, the path relative to the folder and written with bare backslashes: null without that file or
        /// when either is empty.
        /// </summary>
        public (string Name, string Path)? GetInstallShortcut(string installDir)
        {
            string installConfigFile = Path.Combine(installDir, "op_install.json");
            if (!File.Exists(installConfigFile))
                return null;
            JObject installConfig = JObject.Parse(File.ReadAllText(installConfigFile).Replace(".\\", "").Replace("\\", "\\\\"));
            string shortcutsName = installConfig["launcher"]["shortcuts_name"].ToString();
            string launcherPath = installConfig["launcher"]["path"].ToString();
            if (string.IsNullOrWhiteSpace(shortcutsName) || string.IsNullOrWhiteSpace(launcherPath))
                return null;
            return (shortcutsName, launcherPath);
        }
    }
}
