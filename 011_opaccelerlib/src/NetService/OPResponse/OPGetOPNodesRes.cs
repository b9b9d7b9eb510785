/*
 * Response body of the node-area request, split into the areas under the JSON fields "vip" and
 * "common".
 */
using opaccelerlib.NetService.Model;
using Newtonsoft.Json;

namespace opaccelerlib.NetService.OPResponse
{
  public class OPGetOPNodesRes
  {
    [JsonProperty(PropertyName = "vip")]
    public OPNodeInfoArea VipNodes { get; set; }
    [JsonProperty(PropertyName = "common")]
    public OPNodeInfoArea CommonNodes { get; set; }
  }
}
