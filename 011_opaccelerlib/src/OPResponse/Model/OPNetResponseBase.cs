using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace opaccelerlib.OPResponse.Model
{
  /// <summary>
  /// The envelope of every API answer: Code 1 means success, Data holds the payload as JSON.
  /// </summary>
  public class OPNetResponseBase
  {
    [JsonProperty(PropertyName = "code")]
    public int Code { get; set; }
    [JsonProperty(PropertyName = "data")]
    public JToken Data { get; set; }
    [JsonProperty(PropertyName = "msg")]
    public string Msg { get; set; }
  }
}
