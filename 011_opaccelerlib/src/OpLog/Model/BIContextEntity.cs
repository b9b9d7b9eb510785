namespace opaccelerlib.OpLog.Model
{
  /// How an acceleration was started (page, area, control, action), kept for the events of that acceleration.
  public class BIContextEntity
  {
    public BIAreaType AreaType { get; set; }
    public BIStartActionType StartActionType { get; set; }
    public string ExposeString { get; set; }
    /// Where the start was exposed, when ExposeString is blank.
    public BIExposeSite ExposeSite { get; set; }
    public BIControlType ControlType { get; set; }
    public BIAppPage CurrentAppPage { get; set; }
  }
}
