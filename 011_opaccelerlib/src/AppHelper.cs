using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using opaccelerlib.NetService;

namespace opaccelerlib
{
  /// <summary>
  /// Application paths and the channel numbers, which live in the shared settings store
  /// (OPNetGlobalSetting.MK); a channel never written reads as null.
  /// </summary>
  public static class AppHelper
  {
    /// The folder of the settings store and the local config files.
    public static string GetConfigPath()
    {
      return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "dradevo");
    }

    /// The running program's version, e.g. "1.2.3.0".
    public static string GetVersion()
    {
      return Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "";
    }

    /// The version without its revision, e.g. "1.2.3".
    public static string GetShortVersionNumber()
    {
      var v = Assembly.GetEntryAssembly()?.GetName().Version;
      return v == null ? "" : $"{v.Major}.{v.Minor}.{v.Build}";
    }

    /// The product the running program belongs to, from its assembly's Product.
    public static string GetProductName()
    {
      return Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? "";
    }

    /// The developers' mode (more logging, the flow figures on the acceleration panel): environment OP_SUPER_MODE=1.
    public static bool IsSuperMode => Environment.GetEnvironmentVariable("OP_SUPER_MODE") == "1";

    private static string deviceId;

    /// This installation's ID, made once and kept in the settings store; cache false reads the store again.
    public static Task<string> GetDeviceIdAsync(bool cache = true)
    {
      return Task.Run(() =>
      {
        if (cache && deviceId != null)
          return deviceId;
        var id = OPNetGlobalSetting.MK?.GetStringOrDefault("device_id", null);
        if (string.IsNullOrEmpty(id))
        {
          id = Guid.NewGuid().ToString("N");
          OPNetGlobalSetting.MK?.Set("device_id", id);
        }
        return deviceId = id;
      });
    }

    /// The channel of the latest install (after ChannelMapUtil's mapping).
    public static string GetLastChannel() => GetChannel();

    /// The channel number the installer recorded.
    public static string GetLastChannelNumber() => GetOriginalChannel();

    public static string GetLastSubChannel() => GetSecondChannel();

    /// The channel the program was first installed from.
    public static string GetFirstChannel() => GetOriginalChannel();

    /// The game last accelerated or run, as the main client stored it (JSON of its game info).
    public static string GetLastAccInfo()
    {
      return OPNetGlobalSetting.MK?.GetStringOrDefault("last_run_game", "") ?? "";
    }

    /// Deletes the user's local config folder (settings store, images); files in use are left.
    public static void ClearLocalConfig()
    {
      DirectoryHelper.DeleteFolder(GetConfigPath());
    }

    public static string GetOriginalChannel() => GetChannelValue("channel");

    public static string GetChannel() => GetChannelValue("main_channel");

    public static string GetSecondChannel() => GetChannelValue("second_channel");

    public static string GetOriginalScChannel() => GetChannelValue("o_sc_channel");

    public static void SetChannel(string key, string value)
    {
      OPNetGlobalSetting.MK?.Set(key, value);
    }

    private static string GetChannelValue(string key)
    {
      return OPNetGlobalSetting.MK?.GetStringOrDefault(key, null);
    }
  }
}
