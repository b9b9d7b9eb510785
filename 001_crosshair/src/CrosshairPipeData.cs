using Newtonsoft.Json;

namespace crosshair
{


    public class KeyDownData
    {
        [JsonProperty("isControl")]
        public bool IsControl { get; set; } = false;

        [JsonProperty("isShift")]
        public bool IsShift { get; set; } = false;

        [JsonProperty("keyValue")]
        public int KeyValue { get; set; } = 0;
    }

    /// <summary>
    /// Message carried over the named pipe; the overlay's handler reacts only to a Status of exit.
    /// </summary>
    public class CrosshairPipeData
    {
        [JsonProperty("status")]
        public PipeStatus Status { get; set; }

        [JsonProperty("configInfo")]
        public CrosshairConfigInfo ConfigInfo { get; set; }

        [JsonProperty("keyData")]
        public KeyDownData KeyData { get; set; }

    }
}
