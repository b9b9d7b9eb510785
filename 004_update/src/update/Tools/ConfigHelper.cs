using System;
using System.IO;
using System.Reflection;

namespace update.Tools
{
    /// <summary>
    /// The updater's data folder: %LocalAppData%\&lt;entry assembly name&gt;, without a trailing separator.
    /// </summary>
    public static class ConfigHelper
    {
        private static Assembly CurrentAssembly { get; set; }

        public static void SetCurrentAssembly(Assembly assembly)
        {
            CurrentAssembly = assembly;
        }

        /// <param name="isCreate">create the folder when it is missing</param>
        public static string GetConfigPath(bool isCreate = false)
        {
            var name = (CurrentAssembly ?? Assembly.GetEntryAssembly()).GetName().Name;
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), name);
            if (isCreate && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
    }
}
