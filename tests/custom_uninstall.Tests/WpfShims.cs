// Test-only stand-ins for the WPF and Windows Forms types that MainViewModel.cs names (WPF cannot run here):
// the window type and Loaded's event args, the window registry it closes windows through, and StartupPath.
namespace System.Windows
{
    public class Window { }

    public class RoutedEventArgs
    {
        public object Source { get; set; }
    }
}

namespace System.Windows.Forms
{
    public static class Application
    {
        public static string StartupPath => AppContext.BaseDirectory;
    }
}

namespace custom_uninstall
{
    public class MainWindow : System.Windows.Window { }
}

namespace opaccelerlib
{
    /// What the view model registered and closed.
    public static class WindowManagementHelper
    {
        public static Dictionary<string, System.Windows.Window> Wins { get; } = new();
        public static TaskCompletionSource<string> Closed { get; set; } = new();
        public static int Closes;

        public static void AddWin<T>(T win, string key) where T : System.Windows.Window => Wins[key] = win;

        public static void WinClose(string key)
        {
            Wins.Remove(key);
            Interlocked.Increment(ref Closes);
            Closed.TrySetResult(key);
        }
    }
}
