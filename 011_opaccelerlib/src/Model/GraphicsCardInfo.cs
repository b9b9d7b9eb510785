namespace opaccelerlib.Model
{
  /// <summary>
  /// One display adapter as HardwareInfo reads it.
  /// </summary>
  public class GraphicsCardInfo
  {
    public string Description { get; set; }
    /// <summary>Video memory in bytes.</summary>
    public ulong QWMemorySize { get; set; }
    public string AdapterDACType { get; set; }
    public string DriverVersion { get; set; }
    public string DriverDateTime { get; set; }
  }
}
