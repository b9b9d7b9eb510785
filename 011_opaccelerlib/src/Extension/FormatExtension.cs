using System.Net;
using System.Net.Sockets;

namespace opaccelerlib.Extension
{
  public static class FormatExtension
  {
    /// The address as it goes before ":port": an IPv6 address in brackets, anything else as it is.
    public static string FormatIP(this string ip)
    {
      return IPAddress.TryParse(ip, out var a) && a.AddressFamily == AddressFamily.InterNetworkV6 ? $"[{ip}]" : ip;
    }

    public static string GetSerialization(this object obj)
    {
      return SerializationHelper.GetSerialization(obj, Newtonsoft.Json.Formatting.None);
    }

    /// A byte count in the largest unit under 1024 of it, e.g. 1536 → (1.5, "KB").
    public static (double value, string unitName) GetByteUnit(this long bytes)
    {
      string[] units = { "B", "KB", "MB", "GB", "TB" };
      double value = bytes;
      var i = 0;
      while (System.Math.Abs(value) >= 1024 && i < units.Length - 1)
      {
        value /= 1024;
        i++;
      }
      return (value, units[i]);
    }

    /// A speed in bytes per second, e.g. 2048 → (2, "KB/s").
    public static (double value, string unitName) GetByteSpeedUnit(this long bytesPerSecond)
    {
      var (value, unit) = bytesPerSecond.GetByteUnit();
      return (value, unit + "/s");
    }
  }
}
