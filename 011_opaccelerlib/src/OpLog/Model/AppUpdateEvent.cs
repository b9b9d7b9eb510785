namespace opaccelerlib.OpLog.Model
{
  /// <summary>
  /// The updater's report: the update_type, update_status and failed_reason that it hands to bisvr.
  /// </summary>
  public class AppUpdateEvent : VoEvent
  {
    public string update_status { get; set; }
    public long update_time { get; set; }
    public string update_type { get; set; }
    public bool is_force { get; set; }
    public string failed_reason { get; set; }

    public AppUpdateEvent(string update_status, long update_time, string update_type, bool is_force, string failed_reason)
    {
      opevent = "app_update";
      this.update_status = update_status;
      this.update_time = update_time;
      this.update_type = update_type;
      this.is_force = is_force;
      this.failed_reason = failed_reason;
    }
  }
}
