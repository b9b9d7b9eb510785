using System.Collections.Generic;
using Newtonsoft.Json;
using opaccelerlib.DnsProxy.Model;

namespace opaccelerlib.NetService.Model
{
  /// A game with what its detail page shows and how it is accelerated.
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
    [JsonProperty(PropertyName = "officialSite")]
    public string OfficialSite { get; set; }
    /// The name of the game's desktop shortcut.
    [JsonProperty(PropertyName = "shortcut")]
    public string Shortcut { get; set; }
    [JsonProperty(PropertyName = "pcSpeedInfo")]
    public PCSpeedInfo PCSpeedInfo { get; set; }
    [JsonProperty(PropertyName = "opSpeedInfo")]
    public OPSpeedInfo OPSpeedInfo { get; set; }
    [JsonProperty(PropertyName = "dnsProxyConfig")]
    public DnsProxyConfig DnsProxyConfig { get; set; }
    /// 1 once the game was seen started under acceleration, 2 while that is being confirmed.
    [JsonProperty(PropertyName = "gameStartStatus")]
    public int GameStartStatus { get; set; }
    [JsonProperty(PropertyName = "areas")]
    public List<OPGameAreaInfo> Areas { get; set; }

    /// The modes the game offers on the device, null when none.
    public List<AccModeEntity> GetAccModes(AccDeviceType device)
    {
      var modes = device == AccDeviceType.pc ? PCSpeedInfo?.AccModes : OPSpeedInfo?.AccModes;
      return modes?.Count > 0 ? modes : null;
    }

    public OPDeviceType GetDeviceType() => GameDevice == 0 ? OPDeviceType.Windows : OPDeviceType.Android;

    public List<OPGameAreaInfo> GetAreasInfo() => Areas;
  }
}
