// Stand-in for the Windows system proxy (the per-user Internet settings the web proxy switches to its local port
// and back): the setting is kept in this process only, off at start, and no other program sees it.
namespace shadowsocks_cssharp
{
    public static class SystemProxy
    {
        public static bool Enabled { get; private set; }

        /// "host:port" of the proxy last set.
        public static string Server { get; private set; }

        public static void Set(string server)
        {
            Server = server;
            Enabled = true;
        }

        public static void Close()
        {
            Enabled = false;
        }
    }
}
