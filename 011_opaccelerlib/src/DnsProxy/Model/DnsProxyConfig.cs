using Newtonsoft.Json;

namespace opaccelerlib.DnsProxy.Model
{
  /// The DNS servers a game's lookups go to through the node ("a,b"); blank leaves DNS to the system.
  public class DnsProxyConfig
  {
    [JsonProperty(PropertyName = "upstreams")]
    public string UPStreams { get; set; }
  }
}
