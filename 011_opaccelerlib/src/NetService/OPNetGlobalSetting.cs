using System;
using System.Collections.Generic;
using opaccelerlib.NetService.Enum;
using Alampy.ManagedMmkv;
using RestSharp;

namespace opaccelerlib.NetService
{
  /// <summary>
  /// What every request shares: the settings store and the API server's address.
  /// </summary>
  public static class OPNetGlobalSetting
  {
    /// The environment variable that holds the API server's base address, e.g. http://127.0.0.1:5080.
    public const string ApiUrlVariable = "OP_API_URL";

    public static Mmkv MK { get; private set; }

    public static void SetMmkv(Mmkv mmkv)
    {
      MK = mmkv;
    }

    /// What the server is told of the client with every request (OPSettingIni), as headers.
    private static readonly Dictionary<string, string> commonHeaders = new Dictionary<string, string>();

    /// Sets who is asking: the client's version, channels and how it was started.
    public static void OPSettingIni(string version, string channel, string channelNumber, string shortVersion, InstallerSource source, string lastChannel, string lastSubChannel, string firstChannel)
    {
      lock (commonHeaders)
      {
        commonHeaders["version"] = version;
        commonHeaders["channel"] = channel;
        commonHeaders["channel_number"] = channelNumber;
        commonHeaders["short_version"] = shortVersion;
        commonHeaders["installer_source"] = source.ToString();
        commonHeaders["last_channel"] = lastChannel;
        commonHeaders["last_sub_channel"] = lastSubChannel;
        commonHeaders["first_channel"] = firstChannel;
      }
    }

    /// A client for the API server; throws when OP_API_URL is not set.
    public static RestClient CreateClient()
    {
      var url = Environment.GetEnvironmentVariable(ApiUrlVariable);
      if (string.IsNullOrWhiteSpace(url))
        throw new InvalidOperationException($"{ApiUrlVariable} is not set");
      var client = new RestClient(url);
      lock (commonHeaders)
      {
        foreach (var h in commonHeaders)
          if (h.Value != null)
            client.AddDefaultHeader(h.Key, h.Value);
      }
      return client;
    }
  }
}
