using Newtonsoft.Json;

namespace opaccelerlib.NetService.Model
{
  public class GameNodeInfo
  {
    [JsonProperty(PropertyName = "id")]
    public string ID { get; set; }
    [JsonProperty(PropertyName = "ip")]
    public string IP { get; set; }
    [JsonProperty(PropertyName = "port")]
    public int Port { get; set; }
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }
    /// The server's measured delay to the node, ms.
    [JsonProperty(PropertyName = "delay")]
    public long Delay { get; set; }
    /// The node's cipher method and password, and its optional plugin with options.
    [JsonProperty(PropertyName = "key")]
    public string Key { get; set; }
    [JsonProperty(PropertyName = "outUP")]
    public string OutUP { get; set; }
    [JsonProperty(PropertyName = "pluginName")]
    public string PluginName { get; set; }
    [JsonProperty(PropertyName = "pluginOption")]
    public string PluginOption { get; set; }
    [JsonProperty(PropertyName = "alias")]
    public string Alias { get; set; }
    /// An address fetched through the node to check that it carries traffic.
    [JsonProperty(PropertyName = "detectUrl")]
    public string DetectUrl { get; set; }
    [JsonProperty(PropertyName = "regionReal")]
    public string RegionReal { get; set; }
  }
}
