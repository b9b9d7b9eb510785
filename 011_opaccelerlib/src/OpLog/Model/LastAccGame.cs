namespace opaccelerlib.OpLog.Model
{
  /// <summary>
  /// The game last accelerated, reported when the client is uninstalled.
  /// </summary>
  public class LastAccGame : VoEvent
  {
    public string last_acc_info { get; set; }

    public LastAccGame(string last_acc_info)
    {
      opevent = "last_acc_game";
      this.last_acc_info = last_acc_info;
    }
  }
}
