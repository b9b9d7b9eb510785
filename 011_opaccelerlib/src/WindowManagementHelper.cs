using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace opaccelerlib
{
    /// <summary>
    /// The program's open windows by key, so that view models can find and close them from any thread.
    /// </summary>
    public static class WindowManagementHelper
    {
        private static readonly Dictionary<string, Window> wins = new Dictionary<string, Window>();

        public static void AddWin<T>(T win, string key) where T : Window
        {
            lock (wins) wins[key] = win;
        }

        public static T GetWin<T>(string key) where T : Window
        {
            lock (wins) return wins.TryGetValue(key, out var win) ? win as T : null;
        }

        /// <summary>
        /// Forgets the window and closes it on its own thread, after any close already under way has finished.
        /// </summary>
        public static void WinClose(string key)
        {
            Window win;
            lock (wins)
            {
                if (!wins.Remove(key, out win)) return;
            }
            win.Dispatcher.BeginInvoke(win.Close);
        }

        public static void RemoveWin<T>(T win) where T : Window
        {
            lock (wins)
            {
                foreach (var key in wins.Where(w => w.Value == win).Select(w => w.Key).ToList())
                    wins.Remove(key);
            }
        }
    }
}
