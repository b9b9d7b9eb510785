using System.Collections.Generic;
using Newtonsoft.Json;

namespace opaccelerlib.NetService.Model
{
  /// A hosts-file line the acceleration writes (Enable 1 to use it).
  public class PCHostInfo
  {
    [JsonProperty(PropertyName = "domain")]
    public string Domain { get; set; }
    [JsonProperty(PropertyName = "ip")]
    public string IP { get; set; }
    [JsonProperty(PropertyName = "enable")]
    public int Enable { get; set; }
  }

  /// A game's custom acceleration setting, which overrides the server's values it names.
  public class PCDefSetting
  {
    [JsonProperty(PropertyName = "nodeFillSite")]
    public int NodeFillSite { get; set; }
    [JsonProperty(PropertyName = "nodeFillDownload")]
    public int NodeFillDownload { get; set; }
    [JsonProperty(PropertyName = "icmpDelay")]
    public string ICMPDelay { get; set; }
    [JsonProperty(PropertyName = "icmpProxy")]
    public int ICMPProxy { get; set; }
    /// 1: the node is pinged by PingHelper, else by the ping loop's own ICMP echo.
    [JsonProperty(PropertyName = "pingType")]
    public int PingType { get; set; }
    [JsonProperty(PropertyName = "hosts")]
    public List<PCHostInfo> Hosts { get; set; }
  }

  /// How a PC game is accelerated: its processes, packages, limits, hosts and modes.
  public class PCSpeedInfo : OPGameSpeedBase
  {
    /// The custom setting, as the JSON text of a PCDefSetting.
    [JsonProperty(PropertyName = "defSetting")]
    public string DefSetting { get; set; }
    [JsonProperty(PropertyName = "playToPage")]
    public int PlayToPage { get; set; }
    [JsonProperty(PropertyName = "playToDown")]
    public int PlayToDown { get; set; }
    /// The web proxy's rules, one a line.
    [JsonProperty(PropertyName = "speedUrl")]
    public string SpeedUrl { get; set; }
    [JsonProperty(PropertyName = "gamePkg")]
    public string GamePkg { get; set; }
    [JsonProperty(PropertyName = "downPkg")]
    public string DownPkg { get; set; }
    /// The game's and the download's processes, "a.exe,b.exe".
    [JsonProperty(PropertyName = "playProgress")]
    public string PlayProgress { get; set; }
    [JsonProperty(PropertyName = "downProgress")]
    public string DownProgress { get; set; }
    [JsonProperty(PropertyName = "type")]
    public int Type { get; set; }
    [JsonProperty(PropertyName = "icmpDelayTime")]
    public int IcmpDelayTime { get; set; }
    [JsonProperty(PropertyName = "icmpSwitch")]
    public int IcmpSwitch { get; set; }
    [JsonProperty(PropertyName = "dns")]
    public string Dns { get; set; }
    [JsonProperty(PropertyName = "holdUrl")]
    public string HoldUrl { get; set; }
    [JsonProperty(PropertyName = "speedLimitProgressList")]
    public string SpeedLimitProgressList { get; set; }
    [JsonProperty(PropertyName = "speedLimitProgressRate")]
    public int SpeedLimitProgressRate { get; set; }
    /// 1: no site acceleration.
    [JsonProperty(PropertyName = "closePageSpeed")]
    public int ClosePageSpeed { get; set; }
    [JsonProperty(PropertyName = "hosts")]
    public List<PCHostInfo> Hosts { get; set; }
    [JsonProperty(PropertyName = "accModes")]
    public List<AccModeEntity> AccModes { get; set; }

    public PCDefSetting GetDefSetting()
    {
      return string.IsNullOrWhiteSpace(DefSetting) ? null : SerializationHelper.ScriptDeserialize<PCDefSetting>(DefSetting);
    }
  }

  /// The rules of the VIP and the common users.
  public class OPAclPublic
  {
    [JsonProperty(PropertyName = "vip")]
    public OPAclGroup Vip { get; set; }
    [JsonProperty(PropertyName = "common")]
    public OPAclGroup Common { get; set; }
  }

  public class OPAclGroup
  {
    [JsonProperty(PropertyName = "game")]
    public GameAclInfo Game { get; set; }
  }

  /// How an Android game is accelerated; Inland 2 starts no filter.
  public class OPSpeedInfo : OPGameSpeedBase
  {
    [JsonProperty(PropertyName = "inland")]
    public int Inland { get; set; }
    [JsonProperty(PropertyName = "aclPublic")]
    public OPAclPublic AclPublic { get; set; }
    [JsonProperty(PropertyName = "accModes")]
    public List<AccModeEntity> AccModes { get; set; }
  }

  /// One of a game's areas (server regions).
  public class OPGameAreaInfo
  {
    [JsonProperty(PropertyName = "area")]
    public string Area { get; set; }
  }
}
