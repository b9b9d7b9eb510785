using Newtonsoft.Json;

namespace opaccelerlib.NetService.Model
{
  /// <summary>
  /// An upload token for the file store and the address its files are read from (the domain ends with "/").
  /// </summary>
  public class QiNiuToken
  {
    [JsonProperty(PropertyName = "token")]
    public string Token { get; set; }
    [JsonProperty(PropertyName = "domain")]
    public string Domain { get; set; }
  }
}
