using System;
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

    /// A client for the API server; throws when OP_API_URL is not set.
    public static RestClient CreateClient()
    {
      var url = Environment.GetEnvironmentVariable(ApiUrlVariable);
      if (string.IsNullOrWhiteSpace(url))
        throw new InvalidOperationException($"{ApiUrlVariable} is not set");
      return new RestClient(url);
    }
  }
}
