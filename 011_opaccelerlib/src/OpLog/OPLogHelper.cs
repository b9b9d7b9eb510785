using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using opaccelerlib.NetService;
using opaccelerlib.OpLog.Model;
using RestSharp;
using Serilog;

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
      var request = new RestRequest(LogPath, Method.Post).AddStringBody(json, ContentType.Json);
      try
      {
        using var client = OPNetGlobalSetting.CreateClient();
        return await client.ExecuteAsync(request);
      }
      catch (Exception ex)
      {
        // With no API address set the post fails as an unreachable server would, so callers retry or carry on.
        Log.Logger.Error(ex, LogPath);
        return new RestResponse(request) { ResponseStatus = ResponseStatus.Error, ErrorException = ex, ErrorMessage = ex.Message };
      }
    }

    public static Task<RestResponse> PostOpLogWaitAsync(VoEvent evt)
    {
      var body = new VoRequestBody { events = new List<VoEvent> { evt } };
      return PostJsonLogAsync(SerializationHelper.GetSerialization(body, Formatting.None));
    }
  }
}
