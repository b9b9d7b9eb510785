namespace opaccelerlib.OpLog.Model
{
  /// <summary>
  /// One BI event; opevent names it, subclasses add its fields.
  /// </summary>
  public class VoEvent
  {
    public string opevent { get; set; }
  }
}
