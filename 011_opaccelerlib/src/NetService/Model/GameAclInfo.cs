using System.Collections.Generic;
using Newtonsoft.Json;

namespace opaccelerlib.NetService.Model
{
  /// <summary>
  /// A game's acceleration rules ("acl"): what bypasses the node, what goes through the login node and what
  /// counts as download traffic.
  /// </summary>
  public class GameAclInfo
  {
    [JsonProperty(PropertyName = "bypassList")]
    public List<string> BypassList { get; set; }
    [JsonProperty(PropertyName = "siList")]
    public List<string> SiList { get; set; }
    [JsonProperty(PropertyName = "dlList")]
    public List<string> DlList { get; set; }
  }
}
