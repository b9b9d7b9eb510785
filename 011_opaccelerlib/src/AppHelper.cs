using System;
using System.IO;
using System.Reflection;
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

    /// The product name that the running program declares (AssemblyProduct), e.g. the client's window titles.
    public static string GetProductName()
    {
      return Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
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
