using System.ComponentModel;

namespace opaccelerlib.OpLog.Model
{
  /// <summary>
  /// Where a feedback came from, sent as its description in FeedBackEvent.
  /// </summary>
  public enum BIFeedType
  {
    [Description("uninstall")]
    Uninstall,
  }
}
