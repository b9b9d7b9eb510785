using Newtonsoft.Json;

namespace opaccelerlib.NetService.Model
{
  /// <summary>
  /// A game as the lists show it. GameDevice 0 is a PC game, 1 an Android one; Inland 1 marks a game of the
  /// home market.
  /// </summary>
  public class OPGameBaseInfo
  {
    [JsonProperty(PropertyName = "id")]
    public int ID { get; set; }
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }
    [JsonProperty(PropertyName = "packagename")]
    public string PackageName { get; set; }
    [JsonProperty(PropertyName = "icon")]
    public string Icon { get; set; }
    [JsonProperty(PropertyName = "gameDevice")]
    public int GameDevice { get; set; }
    [JsonProperty(PropertyName = "gameType")]
    public string GameType { get; set; }
    [JsonProperty(PropertyName = "inland")]
    public int Inland { get; set; }
    [JsonProperty(PropertyName = "exposeSort")]
    public string ExposeSort { get; set; }
  }
}
