using System.ComponentModel;
using Newtonsoft.Json;

namespace opaccelerlib.NetService.Model
{
  /// How traffic is accelerated: the process filter (WFP) or the local web proxy (WEB).
  public enum AccModeType
  {
    [Description("进程模式")] WFP,
    [Description("网页模式")] WEB,
  }

  /// The device a game runs on; the files spell each in two ways.
  public enum AccDeviceType
  {
    pc = 0,
    PC = pc,
    android = 1,
    PhoneWifi = android,
  }

  public enum OPDeviceType
  {
    Windows,
    Android,
  }

  /// One acceleration mode a game offers; the highest PriorityLevel is tried first.
  public class AccModeEntity
  {
    [JsonProperty(PropertyName = "type")]
    public AccModeType Type { get; set; }
    [JsonProperty(PropertyName = "modeName")]
    public string ModeName { get; set; }
    [JsonProperty(PropertyName = "priorityLevel")]
    public int PriorityLevel { get; set; }
  }

  /// What a helper service knows of the game's package; bit 0x4 of Client_Attr asks for HTTP-only proxying.
  public class OPPackDependentInfo
  {
    [JsonProperty(PropertyName = "client_attr")]
    public long? Client_Attr { get; set; }
  }
}
