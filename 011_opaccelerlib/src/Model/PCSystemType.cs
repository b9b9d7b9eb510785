/*
 * Names each machine kind reported by Win32_ComputerSystem.PCSystemType, with a Description
 * attribute carrying its display text.
 */
using System.ComponentModel;

namespace opaccelerlib.Model
{
  /// <summary>
  /// The machine's kind as Windows reports it (Win32_ComputerSystem.PCSystemType).
  /// </summary>
  public enum PCSystemType
  {
    /// <summary>
    /// 0 is also the enum's default, so an unset value falls here.
    /// </summary>
    [Description("未知")]
    Unspecified = 0,
    [Description("台式机")]
    Desktop = 1,
    [Description("笔记本")]
    Mobile = 2,
    [Description("工作站")]
    Workstation = 3,
    [Description("企业服务器")]
    EnterpriseServer = 4,
    [Description("小型办公服务器")]
    SOHOServer = 5,
    [Description("一体机")]
    AppliancePC = 6,
    [Description("高性能服务器")]
    PerformanceServer = 7,
  }
}
