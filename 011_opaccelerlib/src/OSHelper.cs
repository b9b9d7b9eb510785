using System.Linq;
using System.Management;
using Microsoft.Win32;
using opaccelerlib.Model;

namespace opaccelerlib
{
  /// <summary>
  /// What Windows says about itself (registry and WMI); Windows only, elsewhere every call throws
  /// PlatformNotSupportedException.
  /// </summary>
  public static class OSHelper
  {
    /// <summary>The edition, e.g. "Professional".</summary>
    public static string GetWindowsEdition()
    {
      using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
      return key?.GetValue("EditionID") as string ?? "";
    }

    /// <summary>The system's name and version, e.g. "Microsoft Windows 11 Pro 10.0.22631".</summary>
    public static string GetOSVersionAndCaption()
    {
      var os = HardwareInfo.Query("SELECT Caption, Version FROM Win32_OperatingSystem").FirstOrDefault();
      return os == null ? "" : $"{os["Caption"]} {os["Version"]}";
    }

    public static PCSystemType GetPCSystemType()
    {
      var cs = HardwareInfo.Query("SELECT PCSystemType FROM Win32_ComputerSystem").FirstOrDefault();
      return (PCSystemType)System.Convert.ToInt32(cs?["PCSystemType"] ?? 0);
    }

    public static bool ExistBattery()
    {
      return HardwareInfo.Query("SELECT DeviceID FROM Win32_Battery").Any();
    }
  }
}
