/*
 * Carries one update step's type, status and failure reason; Newtonsoft.Json writes the fields
 * under the snake_case names in the JsonProperty attributes, so changing an attribute changes what
 * the reader gets.
 */
using Newtonsoft.Json;

namespace updater.Model
{
    /// <summary>
    /// An update step as bisvr.exe -e app_update reads it.
    /// </summary>
    public class BIUpdateInfo
    {
        [JsonProperty("update_type")]
        public string UpdateType { get; set; }

        [JsonProperty("update_status")]
        public string UpdateStatus { get; set; }

        [JsonProperty("failed_reason")]
        public string FailedReason { get; set; }

        public BIUpdateInfo(string updateType, string updateStatus, string failedReason)
        {
            UpdateType = updateType;
            UpdateStatus = updateStatus;
            FailedReason = failedReason;
        }
    }
}
