using op.AcceleService.Model;
using opaccelerlib;
using Shadowsocks.Model;
using shadowsocks_cssharp;

namespace op.AcceleService
{
    /// <summary>
    /// The web-proxy engine (WEB mode and site acceleration): a local proxy for the node (stubs/Shadowsocks on this
    /// build) at 127.0.0.1:CurrentConfig.localPort, set as the system proxy while it runs.
    /// </summary>
    public class WebHook : IAccService
    {
        private LocalProxy proxy;

        public Configuration CurrentConfig { get; private set; }
        public bool IsRun => proxy?.IsRun == true;

        /// The stand-in proxy contacts no node, so the config's node and rules are not used here.
        public AccStartStatus Start(IAccConfig config)
        {
            CurrentConfig = new Configuration { localPort = NetworkHelper.GetAvailablePort(1080) };
            Start();
            return new AccStartStatus { IsStart = IsRun };
        }

        /// Starts again with the config of the last start.
        public void Start()
        {
            proxy = new LocalProxy(CurrentConfig);
            if (proxy.Start())
                SystemProxy.Set(LocalAddress);
        }

        public void Stop()
        {
            proxy?.Stop();
            if (IsCurrentAccProxySetting(LocalAddress))
                SystemProxy.Close();
        }

        /// Bytes through the proxy since its last start.
        public long? TotalFlow() => proxy?.TotalBytes;

        private string LocalAddress => $"127.0.0.1:{CurrentConfig?.localPort}";

        /// Whether the system proxy is on and points at the address ("host:port").
        public static bool IsCurrentAccProxySetting(string address) => SystemProxy.Enabled && SystemProxy.Server == address;

        public static bool GetSystemProxyStatus() => SystemProxy.Enabled;

        public static void ClosedProxy() => SystemProxy.Close();
    }
}
