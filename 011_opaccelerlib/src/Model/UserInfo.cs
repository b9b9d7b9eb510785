using Newtonsoft.Json;

namespace opaccelerlib.Model
{
  /// The signed-in user, whose rid goes with the BI events.
  public class UserInfo
  {
    [JsonProperty(PropertyName = "rid")]
    public int Rid { get; set; }
    /// 4 for a VIP user.
    [JsonProperty(PropertyName = "flag")]
    public int Flag { get; set; }
    /// 1 once the user's real name is verified (as an adult).
    [JsonProperty(PropertyName = "isAdult")]
    public int IsAdult { get; set; }
  }
}
