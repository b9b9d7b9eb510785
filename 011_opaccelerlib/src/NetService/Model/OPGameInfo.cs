using System.Collections.Generic;
using Newtonsoft.Json;

namespace opaccelerlib.NetService.Model
{
  /// A game with what its detail page shows.
  public class OPGameInfo : OPGameBaseInfo
  {
    [JsonProperty(PropertyName = "description")]
    public string Description { get; set; }
    /// Addresses of the game's screenshots.
    [JsonProperty(PropertyName = "thumbnails")]
    public List<string> Thumbnails { get; set; }
    /// The game's file (DownloadType 1) or the page to get it from, with the file's MD5.
    [JsonProperty(PropertyName = "downloadAddress")]
    public string DownloadAddress { get; set; }
    [JsonProperty(PropertyName = "downloadMD5")]
    public string DownloadMD5 { get; set; }
    [JsonProperty(PropertyName = "downloadType")]
    public int DownloadType { get; set; }
    /// 1 when the file is the publisher's own.
    [JsonProperty(PropertyName = "downloadSource")]
    public int DownloadSource { get; set; }
    /// The launchers the game starts from.
    [JsonProperty(PropertyName = "platformList")]
    public List<OPGamePlatformInfo> PlatformList { get; set; }
  }
}
