using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using opaccelerlib.Model;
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

    /// Posts one event of the user (null when nobody is signed in); a failure is only logged. With wait the call
    /// returns once the post is answered; with logLocal the body also goes to the client's log.
    public static void PostOpLog(VoEvent evt, UserInfo user, bool wait = false, bool logLocal = false)
    {
      PostOpLogs(new List<VoEvent> { evt }, user, wait, logLocal);
    }

    /// Posts the events in one body, as PostOpLog does one.
    public static void PostOpLogs(List<VoEvent> events, UserInfo user, bool wait = false, bool logLocal = false)
    {
      var json = SerializationHelper.GetSerialization(new VoRequestBody { events = events, rid = user?.Rid }, Formatting.None);
      if (logLocal)
        Log.Information("BI " + json);
      var post = PostAndLogAsync(json);
      if (wait)
        post.GetAwaiter().GetResult();
    }

    private static async Task PostAndLogAsync(string json)
    {
      try
      {
        var res = await PostJsonLogAsync(json).ConfigureAwait(false);
        if (!res.IsSuccessful)
          Log.Warning($"BI post failed: {res.StatusCode} {res.ErrorMessage}");
      }
      catch (Exception ex)
      {
        Log.Warning($"BI post failed: {ex.Message}");
      }
    }

    public static Task<RestResponse> PostOpLogWaitAsync(VoEvent evt)
    {
      var body = new VoRequestBody { events = new List<VoEvent> { evt } };
      return PostJsonLogAsync(SerializationHelper.GetSerialization(body, Formatting.None));
    }
  }
}
