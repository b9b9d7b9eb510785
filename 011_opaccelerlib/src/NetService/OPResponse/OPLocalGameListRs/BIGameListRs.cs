using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace opaccelerlib.NetService.OPResponse.OPLocalGameListRs
{
  /// <summary>
  /// The catalogue games matched by the local shortcuts.
  /// </summary>
  public class BIGameListRs
  {
    [JsonProperty(PropertyName = "list")]
    public List<JObject> GameList { get; set; }
  }
}
