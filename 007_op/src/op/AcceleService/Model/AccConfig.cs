using opaccelerlib.DnsProxy.Model;
using System.Collections.Generic;

namespace op.AcceleService.Model
{
    /// <summary>
    /// The config an accelerator engine starts with (NetFilterConfig, WebHookConfig).
    /// </summary>
    public interface IAccConfig
    {
    }

    /// <summary>
    /// Whether an engine started; if not, Status may say why (a NetFilterStatus).
    /// </summary>
    public class AccStartStatus
    {
        public bool IsStart { get; set; }
        public object Status { get; set; }
    }

    public enum NetFilterStatus
    {
        CertificateError,
        FileMissing,
        NotFoundNetfilter,
        SystemErrNotFoundPath,
        NetFilterConflict,
        NetFilterLEConflict,
    }

    /// <summary>
    /// A node's local redirector: the node (game, download DL, login SI) and the local address Local:Local_Port that
    /// carries its traffic; Head names the package and user to the node.
    /// </summary>
    public class LocalConfig
    {
        public string IP { get; set; }
        public string Method { get; set; }
        public string Password { get; set; }
        public int Port { get; set; }
        public string DLIP { get; set; }
        public string DLMethod { get; set; }
        public int DLPort { get; set; }
        public string DLPassword { get; set; }
        public string SIIP { get; set; }
        public string SIMethod { get; set; }
        public int SIPort { get; set; }
        public string SIPassword { get; set; }
        public string Local { get; set; }
        public int Local_Port { get; set; }
        public string Head { get; set; }
        public string PluginName { get; set; }
        public string PluginOption { get; set; }
    }

    /// <summary>
    /// What the traffic filter is to do: redirect ProxyProcess ("a.exe,b.exe") to LocalRedirectorAddress and
    /// ProxySiteProcess to LocalSiteRedirectorAddress, cap LimitProcess at LimitSpeed, and the DNS, ICMP and
    /// address-list rules that the driver applies.
    /// </summary>
    public class NetFilterConfig : IAccConfig
    {
        public NetFilterConfig(LocalConfig game, LocalConfig site, string holdUrl)
        {
            (GameNodeConfig, SiteNodeConfig, HoldUrl) = (game, site, holdUrl);
        }

        /// An Android game's filter: addresses that bypass the node, the download white list and the login list.
        public NetFilterConfig(LocalConfig game, List<string> bypass, List<string> whiteList, List<string> proxyList)
        {
            (GameNodeConfig, BypassList, WhiteList, ProxyList) = (game, bypass, whiteList, proxyList);
        }

        public LocalConfig GameNodeConfig { get; }
        public LocalConfig SiteNodeConfig { get; }
        public string HoldUrl { get; }
        public List<string> BypassList { get; }
        public List<string> WhiteList { get; }
        public List<string> ProxyList { get; }
        public DnsProxyConfig DnsConfig { get; set; }
        public bool BypassDns { get; set; }
        public string RemoteDns { get; set; }
        public string ProxyProcess { get; set; }
        public string ProxySiteProcess { get; set; }
        public string LimitProcess { get; set; }
        public int LimitSpeed { get; set; }
        public bool OpenICMP { get; set; }
        public string ICMPAddress { get; set; }
        public string LocalRedirectorAddress { get; set; }
        public string LocalSiteRedirectorAddress { get; set; }
        public int ICMPDelay { get; set; }
        public bool ICMPProxy { get; set; }
        public bool OnlyProxyHttp { get; set; }
    }

    /// <summary>
    /// Traffic through the filter since it started, in bytes, and per second at the last count: the game's
    /// processes, the download's and the capped ones.
    /// </summary>
    public class GameFlowInfo
    {
        public long ProcessInBytes { get; set; }
        public long ProcessOutBytes { get; set; }
        public long DlProcessInBytes { get; set; }
        public long DlProcessOutBytes { get; set; }
        public long LimitInBytes { get; set; }
        public long LimitOutBytes { get; set; }
        public long ProcessInSpeed { get; set; }
        public long ProcessOutSpeed { get; set; }
        public long DlProcessInSpeed { get; set; }
        public long DlProcessOutSpeed { get; set; }
        public long LimitInSpeed { get; set; }
        public long LimitOutSpeed { get; set; }
        public long TotalInBytes => ProcessInBytes + DlProcessInBytes + LimitInBytes;
        public long TotalOutBytes => ProcessOutBytes + DlProcessOutBytes + LimitOutBytes;
        public long TotalInSpeed => ProcessInSpeed + DlProcessInSpeed + LimitInSpeed;
        public long TotalOutSpeed => ProcessOutSpeed + DlProcessOutSpeed + LimitOutSpeed;

        public long GetTotalFlow() => TotalInBytes + TotalOutBytes;
        public long GetProcessFlow() => ProcessInBytes + ProcessOutBytes;
        public long GetDlProcessFlow() => DlProcessInBytes + DlProcessOutBytes;
        public long GetLimitFlow() => LimitInBytes + LimitOutBytes;
    }

    /// <summary>
    /// The flow totals at the last heartbeat, to count the next interval's traffic from.
    /// </summary>
    public class HistoricalFlowInfo
    {
        public long TotalFlow { get; set; }
        public long Download_Flow { get; set; }
        public long Game_Flow { get; set; }
        public long Limit_Flow { get; set; }
    }
}
