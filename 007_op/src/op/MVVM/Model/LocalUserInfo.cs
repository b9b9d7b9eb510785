/*
 * Maps a JSON record with keys rid and isAdult onto two integer properties.
 */
namespace op.MVVM.Model
{
    using Newtonsoft.Json;

    public class LocalUserInfo
    {
        [JsonProperty(PropertyName = "rid")]
        public int Rid { get; set; }

        [JsonProperty(PropertyName = "isAdult")]
        public int IsAdult { get; set; }
    }
}
