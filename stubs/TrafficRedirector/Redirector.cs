// Stand-in for the kernel traffic-redirect driver behind the main client's NetFilter/NFController, which on Windows
// sends the chosen processes' traffic to a local redirector (the local proxy of a node) and caps the speed of
// others. This one redirects and caps nothing: it only keeps whether a filter runs, so that the client's start,
// limit and stop paths run; one filter runs at a time.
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
        private static bool _running;

        /// False when a filter is already running.
        public static bool Start(IEnumerable<RedirectRule> rules)
        {
            lock (_lock)
            {
                if (_running)
                    return false;
                _running = true;
                return true;
            }
        }

        /// Caps the listed processes ("a.exe,b.exe") at rate; "" and 0 lift the cap. Nothing is capped here.
        public static void SetLimit(string processes, int rate)
        {
        }

        public static void Stop()
        {
            lock (_lock)
                _running = false;
        }
    }
}
