/*
 * Reads hardware details through WQL queries and turns the returned WMI objects into display
 * strings or GraphicsCardInfo records. Every public getter goes through Get, which keys kept
 * answers by the exact query text, so the two Win32_OperatingSystem queries with different columns
 * each run on their own. Dispose releases whatever Get has kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using opaccelerlib.Model;

namespace opaccelerlib
{
  /// <summary>
  /// The machine's hardware as WMI reports it; Windows only, elsewhere every query throws
  /// PlatformNotSupportedException. With caching, each WMI class is asked once and its answer kept until
  /// Dispose; without, every call asks afresh.
  /// </summary>
  public class HardwareInfo : IDisposable
  {
    private readonly bool cache;
    /// <summary>
    /// Keyed by the full WQL string and filled only when cache is true, so without caching nothing
    /// is kept here and Dispose has nothing to release.
    /// </summary>
    private readonly Dictionary<string, List<ManagementBaseObject>> answers = new Dictionary<string, List<ManagementBaseObject>>();

    public HardwareInfo(bool cache)
    {
      this.cache = cache;
    }

    public List<GraphicsCardInfo> GetGraphicsCardInfo()
    {
      // A missing AdapterRAM reads as 0; DriverDate is a CIM datetime string, e.g.
      // "20230115000000.000000-000" becomes "2023-01-15".
      return Get("SELECT Description, AdapterRAM, AdapterDACType, DriverVersion, DriverDate FROM Win32_VideoController").Select(v => new GraphicsCardInfo
      {
        Description = v["Description"]?.ToString(),
        QWMemorySize = Convert.ToUInt64(v["AdapterRAM"] ?? 0),
        AdapterDACType = v["AdapterDACType"]?.ToString(),
        DriverVersion = v["DriverVersion"]?.ToString(),
        DriverDateTime = v["DriverDate"] == null ? "" : ManagementDateTimeConverter.ToDateTime(v["DriverDate"].ToString()).ToString("yyyy-MM-dd"),
      }).ToList();
    }

    public string GetMotherboardModel()
    {
      var board = Get("SELECT Manufacturer, Product FROM Win32_BaseBoard").FirstOrDefault();
      return board == null ? "" : $"{board["Manufacturer"]} {board["Product"]}";
    }

    public string GetProcessorName()
    {
      // A machine with several processors gives their names joined, e.g. "A & B".
      return string.Join(" & ", Get("SELECT Name FROM Win32_Processor").Select(p => p["Name"]?.ToString().Trim()));
    }

    /// <summary>One line a memory module: maker, part number, size and speed.</summary>
    public List<string> GetMemoryModules()
    {
      return Get("SELECT Manufacturer, PartNumber, Capacity, Speed FROM Win32_PhysicalMemory")
        .Select(m => $"{m["Manufacturer"]} {m["PartNumber"]?.ToString().Trim()} {ToGB(Convert.ToUInt64(m["Capacity"] ?? 0))} {m["Speed"]}MHz").ToList();
    }

    public string GetAvailableMemory()
    {
      // FreePhysicalMemory is in kilobytes, hence the * 1024 before ToGB, e.g. 8388608 KB becomes
      // 8589934592 bytes, shown as "8GB".
      return ToGB(Convert.ToUInt64(Get("SELECT FreePhysicalMemory FROM Win32_OperatingSystem").FirstOrDefault()?["FreePhysicalMemory"] ?? 0) * 1024);
    }

    public string GetTotalMemory()
    {
      // TotalVisibleMemorySize is in kilobytes too, scaled the same way as the free memory above.
      return ToGB(Convert.ToUInt64(Get("SELECT TotalVisibleMemorySize FROM Win32_OperatingSystem").FirstOrDefault()?["TotalVisibleMemorySize"] ?? 0) * 1024);
    }

    /// <summary>The physical network adapters: name and MAC address.</summary>
    public List<string> GetNetworkAdapters()
    {
      return Get("SELECT Name, MACAddress FROM Win32_NetworkAdapter WHERE PhysicalAdapter = TRUE").Select(n => $"{n["Name"]} {n["MACAddress"]}").ToList();
    }

    public List<string> GetSoundDevices()
    {
      return Get("SELECT Name FROM Win32_SoundDevice").Select(s => s["Name"]?.ToString()).ToList();
    }

    /// <summary>
    /// The disk that holds the drive (e.g. "C:\"): its model, interface and size, and the drive's file system
    /// and free space.
    /// </summary>
    public string GetHardDiskInfo(string driveName)
    {
      // "C:\" becomes "C:", the form Win32_LogicalDisk uses for DeviceID.
      var id = driveName.TrimEnd('\\', '/');
      var logical = Get($"SELECT FileSystem, Size, FreeSpace FROM Win32_LogicalDisk WHERE DeviceID = '{id}'").FirstOrDefault();
      // Follows the logical drive to its partition and then to the physical disk; a drive with no
      // partition leaves disk null, so its model and interface print blank and its size "0GB".
      var partition = Get($"ASSOCIATORS OF {{Win32_LogicalDisk.DeviceID='{id}'}} WHERE AssocClass = Win32_LogicalDiskToPartition").FirstOrDefault();
      var disk = partition == null ? null : Get($"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{partition["DeviceID"]}'}} WHERE AssocClass = Win32_DiskDriveToDiskPartition").FirstOrDefault();
      return $"{disk?["Model"]} {disk?["InterfaceType"]} {ToGB(Convert.ToUInt64(disk?["Size"] ?? 0))} {id} {logical?["FileSystem"]} free {ToGB(Convert.ToUInt64(logical?["FreeSpace"] ?? 0))}";
    }

    public void Dispose()
    {
      foreach (var item in answers.Values.SelectMany(a => a))
        item.Dispose();
      answers.Clear();
    }

    private List<ManagementBaseObject> Get(string wql)
    {
      // Consulted before any query, so a cached answer is handed back as the same objects on every
      // call.
      if (answers.TryGetValue(wql, out var known))
        return known;
      var found = Query(wql);
      if (cache)
        answers[wql] = found;
      return found;
    }

    /// <summary>Runs one WQL query against root\cimv2.</summary>
    internal static List<ManagementBaseObject> Query(string wql)
    {
      using var searcher = new ManagementObjectSearcher(wql);
      return searcher.Get().Cast<ManagementBaseObject>().ToList();
    }

    /// <summary>
    /// Shows at most two decimals with trailing zeros dropped, e.g. 1610612736 bytes gives "1.5GB".
    /// </summary>
    private static string ToGB(ulong bytes) => $"{bytes / 1024d / 1024 / 1024:0.##}GB";
  }
}
