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
  }
}
