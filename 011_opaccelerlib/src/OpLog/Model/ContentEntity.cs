using Serilog.Events;

namespace opaccelerlib.OpLog.Model
{
  /// <summary>
  /// What bisvr -c carries: the log level to use and the BI request body to post as is.
  /// </summary>
  public class ContentEntity
  {
    public LogEventLevel LogEvent { get; set; }
    public string JsonConetnt { get; set; }
  }
}
