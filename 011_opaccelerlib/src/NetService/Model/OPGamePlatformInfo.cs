using Newtonsoft.Json;

namespace opaccelerlib.NetService.Model
{
  /// A launcher a PC game starts from: ID is its kind (4-14, the client's PlatTypeEnum), GameId the launcher's own
  /// entry, DownloadUrl its installer.
  public class OPGamePlatformInfo
  {
    [JsonProperty(PropertyName = "id")]
    public string ID { get; set; }
    [JsonProperty(PropertyName = "gameId")]
    public int GameId { get; set; }
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }
    [JsonProperty(PropertyName = "packagename")]
    public string PackageName { get; set; }
    [JsonProperty(PropertyName = "downloadUrl")]
    public string DownloadUrl { get; set; }
  }
}
