using System.Collections.Generic;
using Newtonsoft.Json;

namespace opaccelerlib.OpLog.Model
{
  public class VoRequestBody
  {
    public List<VoEvent> events { get; set; }
    /// The user the events belong to; left out when nobody is signed in.
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public int? rid { get; set; }
  }
}
