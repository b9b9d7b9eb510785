// Stand-in for the kernel traffic-redirect driver behind the main client's NetFilter/NFController, which on Windows
// sends the chosen processes' traffic to a local redirector (the local proxy of a node) and caps the speed of
// others. This one redirects and caps nothing: it keeps the rules and the limit it is given while it runs, so that
// the client's start, limit and stop paths run; one filter runs at a time.
namespace TrafficRedirector
{
    /// The processes ("a.exe,b.exe") whose traffic goes to the redirector at "host:port".
    public class RedirectRule
    {
        public string Processes { get; set; }
        public string Redirector { get; set; }
    }

    public static class Redirector
    {
        private static readonly object _lock = new();

        public static bool IsRunning { get; private set; }
        public static IReadOnlyList<RedirectRule> Rules { get; private set; } = [];
        public static string LimitProcesses { get; private set; } = "";
        public static int LimitRate { get; private set; }

        /// False when a filter is already running.
        public static bool Start(IEnumerable<RedirectRule> rules)
        {
            lock (_lock)
            {
                if (IsRunning)
                    return false;
                Rules = rules.ToList();
                IsRunning = true;
                return true;
            }
        }

        /// Caps the listed processes ("a.exe,b.exe") at rate; "" and 0 lift the cap.
        public static void SetLimit(string processes, int rate)
        {
            lock (_lock)
            {
                LimitProcesses = processes ?? "";
                LimitRate = rate;
            }
        }

        public static void Stop()
        {
            lock (_lock)
            {
                IsRunning = false;
                Rules = [];
                SetLimit("", 0);
            }
        }
    }
}
