using Newtonsoft.Json;

namespace opaccelerlib.NetService.Model
{
  /// <summary>
  /// A game of the catalogue, as the client stores it (e.g. the last one run).
  /// </summary>
  public class OPGameInfo
  {
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }
    [JsonProperty(PropertyName = "packagename")]
    public string PackageName { get; set; }
  }
}
