/*
 * A static key-to-window map: AddWin stores or replaces a window under a key, WinClose closes the
 * window under a key if there is one, and RemoveWin drops every key pointing at a window. WinClose
 * does not remove the entry, so a closed window stays mapped until RemoveWin runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace updater.Tools
{
    /// <summary>
    /// Open windows by key, so that code without a window reference can close one.
    /// </summary>
    public static class WindowManagementHelper
    {
        private static readonly Dictionary<string, Window> Windows = new Dictionary<string, Window>();

        public static void AddWin<T>(T win, string key) where T : Window
        {
            Windows[key] = win;
        }

        public static void WinClose(string key)
        {
            if (Windows.TryGetValue(key, out Window win))
            {
                win.Close();
            }
        }

        public static void RemoveWin(Window win)
        {
            foreach (var key in Windows.Where(x => x.Value == win).Select(x => x.Key).ToList())
            {
                Windows.Remove(key);
            }
        }
    }
}
