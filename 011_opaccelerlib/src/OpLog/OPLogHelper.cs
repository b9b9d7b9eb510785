using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using opaccelerlib.NetService;
using opaccelerlib.OpLog.Model;
using RestSharp;

namespace opaccelerlib.OpLog
{
  /// <summary>
  /// Posts BI events to the API server's log path as {"events":[...]}.
  /// </summary>
  public static class OPLogHelper
  {
    public const string LogPath = "/pcapi/bi/log";

    public static async Task<RestResponse> PostJsonLogAsync(string json)
    {
      using var client = OPNetGlobalSetting.CreateClient();
      return await client.ExecuteAsync(new RestRequest(LogPath, Method.Post).AddStringBody(json, ContentType.Json));
    }

    public static Task<RestResponse> PostOpLogWaitAsync(VoEvent evt)
    {
      var body = new VoRequestBody { events = new List<VoEvent> { evt } };
      return PostJsonLogAsync(SerializationHelper.GetSerialization(body, Formatting.None));
    }
  }
}
