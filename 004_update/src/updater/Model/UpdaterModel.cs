using System;
using System.Collections.Generic;
using System.Text;

namespace updater.Model
{
    /// <summary>
    /// The JSON argument the main program starts the updater with. InstallerURL, InstallPath, TempUpdatePath
    /// and PatchUrl are Base64 of UTF-8 text.
    /// </summary>
    public class UpdaterModel
    {
        public string InstallerURL { get; set; }
        public string InstallerCheckSum { get; set; }
        public string InstallPath { get; set; }
        public string TempUpdatePath { get; set; }
        public string PatchUrl { get; set; }
        public string PatchMd5 { get; set; }
        /// <summary>Main program's exe name, started from InstallPath when the update is done.</summary>
        public string AppName { get; set; }
        public string ProductName { get; set; }
        /// <summary>Update notes, one per "\r\n" line.</summary>
        public string UpdateStr { get; set; }
        public string VerStr { get; set; }
        public string UID { get; set; }
        /// <summary>The main program's window handle as a decimal number.</summary>
        public string Handel { get; set; }
        public List<string> Images { get; set; }
        /// <summary>Other process names to stop when they run from InstallPath.</summary>
        public List<string> KillPorcess { get; set; }
        /// <summary>Milliseconds to wait for a process to exit before it is killed.</summary>
        public int WaitTime { get; set; }

        /// <summary>
        /// PatchUrl decoded; empty when there is no patch.
        /// </summary>
        public string GetRealPatchUrl()
        {
            return string.IsNullOrWhiteSpace(PatchUrl) ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(PatchUrl));
        }
    }
}
