// Stand-in for the vendor's incremental-patch SDK (namespace OppcFileUpdate), which no registry serves.
// A patch here is a zip archive of the changed files laid out as they sit in the install folder: applying it
// backs up each file it replaces and notes each file it adds; ReversePackFiles puts the old state back.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace OppcFileUpdate
{
    public class ReversePackEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class DownloadResponseEventArgs : EventArgs
    {
        public string Message { get; set; }
        public long CurrentProcessSize { get; set; }
        public long TotalProcessSize { get; set; }
    }

    public class OppcUpdateService
    {
        public event EventHandler<ReversePackEventArgs> ReversePackEventArgsEventHandler;
        public event EventHandler<DownloadResponseEventArgs> UpdateCompletedStatus;

        private string installDir;
        private string backupDir;
        private readonly List<string> addedFiles = new List<string>();

        /// <summary>
        /// Extracts every file of the patch archive into installDir, replacing what is there. Returns false,
        /// with the reason in UpdateCompletedStatus, when the archive cannot be read or a file cannot be written.
        /// </summary>
        public bool UpdateNewVersion(string patchFile, string installDir)
        {
            this.installDir = installDir;
            backupDir = Path.Combine(Path.GetTempPath(), "oppc_backup_" + Guid.NewGuid().ToString("N"));
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(patchFile))
                {
                    var files = zip.Entries.Where(x => !string.IsNullOrEmpty(x.Name)).ToList();
                    for (int i = 0; i < files.Count; i++)
                    {
                        string target = Path.Combine(installDir, files[i].FullName);
                        if (File.Exists(target))
                        {
                            string backup = Path.Combine(backupDir, files[i].FullName);
                            Directory.CreateDirectory(Path.GetDirectoryName(backup));
                            File.Copy(target, backup, true);
                        }
                        else
                        {
                            addedFiles.Add(target);
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        files[i].ExtractToFile(target, true);
                        UpdateCompletedStatus?.Invoke(this, new DownloadResponseEventArgs { Message = files[i].FullName, CurrentProcessSize = i + 1, TotalProcessSize = files.Count });
                    }
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException)
            {
                UpdateCompletedStatus?.Invoke(this, new DownloadResponseEventArgs { Message = e.Message });
                return false;
            }
        }

        /// <summary>
        /// Undoes the last UpdateNewVersion: removes the files it added and copies back the files it replaced.
        /// </summary>
        public void ReversePackFiles()
        {
            foreach (string file in addedFiles.Where(File.Exists))
            {
                File.Delete(file);
                ReversePackEventArgsEventHandler?.Invoke(this, new ReversePackEventArgs { Message = "removed " + file });
            }
            addedFiles.Clear();
            if (backupDir == null || !Directory.Exists(backupDir))
            {
                return;
            }
            foreach (string backup in Directory.GetFiles(backupDir, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(installDir, Path.GetRelativePath(backupDir, backup));
                File.Copy(backup, target, true);
                ReversePackEventArgsEventHandler?.Invoke(this, new ReversePackEventArgs { Message = "restored " + target });
            }
            Directory.Delete(backupDir, true);
        }
    }
}
