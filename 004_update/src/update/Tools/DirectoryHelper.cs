using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace update.Tools
{
    public static class DirectoryHelper
    {
        /// <summary>
        /// Creates (if missing) and returns the folder dir under the data folder.
        /// </summary>
        public static string CreateConfigDirectory(string dir)
        {
            var path = Path.Combine(ConfigHelper.GetConfigPath(true), dir);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Deletes everything under dir except the top-level entries named in exclude, and dir itself when
        /// isDelSelf. Each deleted path goes to deletes, each failure to errors; true when nothing failed.
        /// </summary>
        public static bool DeleteFolder(string dir, ref List<string> errors, ref List<string> deletes, bool isDelSelf = false, List<string> exclude = null)
        {
            if (!Directory.Exists(dir))
            {
                return true;
            }
            int failed = errors.Count;
            foreach (var entry in Directory.GetFileSystemEntries(dir))
            {
                if (exclude?.Contains(Path.GetFileName(entry), StringComparer.OrdinalIgnoreCase) == true)
                {
                    continue;
                }
                try
                {
                    if (Directory.Exists(entry))
                    {
                        Directory.Delete(entry, true);
                    }
                    else
                    {
                        File.SetAttributes(entry, FileAttributes.Normal);
                        File.Delete(entry);
                    }
                    deletes.Add(entry);
                }
                catch (Exception e)
                {
                    errors.Add(entry + " " + e.Message);
                }
            }
            if (isDelSelf && errors.Count == failed)
            {
                try
                {
                    Directory.Delete(dir, true);
                    deletes.Add(dir);
                }
                catch (Exception e)
                {
                    errors.Add(dir + " " + e.Message);
                }
            }
            return errors.Count == failed;
        }

        public static bool FileDel(string file, out string errmsg)
        {
            errmsg = "";
            try
            {
                if (File.Exists(file))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                return true;
            }
            catch (Exception e)
            {
                errmsg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Removes a folder through cmd's rd, which also clears read-only files; a null or empty dir does nothing.
        /// </summary>
        public static void ProcessDelete(string dir)
        {
            if (string.IsNullOrWhiteSpace(dir))
            {
                return;
            }
            RunCmd($"/c rd /s /q \"{dir}\"");
        }

        /// <summary>
        /// Copies the folder src over dst through xcopy.
        /// </summary>
        public static void ProcessXcopy(string src, string dst)
        {
            RunCmd($"/c xcopy \"{src}\" \"{dst}\" /e /i /y /q");
        }

        private static void RunCmd(string arguments)
        {
            using (var p = Process.Start(new ProcessStartInfo("cmd", arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                p.WaitForExit();
            }
        }
    }
}
