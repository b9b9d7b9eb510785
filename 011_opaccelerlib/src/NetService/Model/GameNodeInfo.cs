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
    [JsonProperty(PropertyName = "delay")]
    public long Delay { get; set; }
  }
}
