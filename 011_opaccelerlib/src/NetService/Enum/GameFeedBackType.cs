namespace opaccelerlib.NetService.Enum
{
  /// <summary>
  /// The kind of a feedback (NetFeedback), sent as its number.
  /// </summary>
  public enum GameFeedBackType
  {
    Uninstall = 5,
  }
}
