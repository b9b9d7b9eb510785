/*
 * A titled group of nodes: JSON "name" fills Title, and the "s1" and "s2" arrays fill two node
 * lists.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace opaccelerlib.NetService.Model
{
  public class OPNodeInfoArea
  {
    [JsonProperty(PropertyName = "name")]
    public string Title { get; set; }
    [JsonProperty(PropertyName = "s1")]
    public List<OPNodeInfo> MajorNodes { get; set; }
    [JsonProperty(PropertyName = "s2")]
    public List<OPNodeInfo> MinorNodes { get; set; }
  }
}
