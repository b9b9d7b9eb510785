// Stand-in for the shadowsocks client's configuration model (Shadowsocks.Model): the server entry that the main
// client's WebHookConfig extends, and the local settings that WebHook exposes as CurrentConfig.
namespace Shadowsocks.Model
{
    /// A shadowsocks server: address, port, cipher method, password and an optional plugin with its options.
    public class Server
    {
        public string server;
        public int server_port;
        public string method;
        public string password;
        public string plugin;
        public string plugin_opts;
    }

    /// The local side: the port the local proxy listens on at 127.0.0.1.
    public class Configuration
    {
        public int localPort;
    }
}
