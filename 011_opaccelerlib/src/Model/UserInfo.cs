using Newtonsoft.Json;

namespace opaccelerlib.Model
{
  /// The signed-in user, whose rid goes with the BI events.
  public class UserInfo
  {
    [JsonProperty(PropertyName = "rid")]
    public int Rid { get; set; }
  }
}
