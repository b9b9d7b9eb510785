using System;
using Newtonsoft.Json;
using opaccelerlib.OPResponse.Model;
using RestSharp;
using Serilog;

namespace opaccelerlib.NetService
{
  /// <summary>
  /// One API request. Fire sends it and keeps the HTTP answer in CurrentResponse and the parsed envelope
  /// in OPRes, then hands the envelope to ProcessData. A JSON ContentType sends GetPostBody as JSON;
  /// otherwise its properties go as form (or query) parameters.
  /// </summary>
  public abstract class OPNetBase
  {
    public string Path { get; set; }
    public Method Method { get; set; } = Method.Get;
    public string ContentType { get; set; }

    public RestResponse CurrentResponse { get; private set; }
    public OPNetResponseBase OPRes { get; private set; }

    public virtual object GetPostBody()
    {
      return null;
    }

    protected virtual void ProcessData(OPNetResponseBase res)
    {
    }

    public void Fire()
    {
      try
      {
        var request = new RestRequest(Path, Method);
        var body = GetPostBody();
        if (body != null && ContentType == RestSharp.ContentType.Json)
          request.AddStringBody(SerializationHelper.GetSerialization(body, Formatting.None), ContentType);
        else if (body != null)
          request.AddObject(body);

        using var client = OPNetGlobalSetting.CreateClient();
        CurrentResponse = client.Execute(request);
        if (!CurrentResponse.IsSuccessful)
        {
          Log.Logger.Warning($"{Method} {Path} failed: {CurrentResponse.StatusCode} {CurrentResponse.ErrorMessage}");
          return;
        }
        OPRes = SerializationHelper.ScriptDeserialize<OPNetResponseBase>(CurrentResponse.Content);
        if (OPRes != null)
          ProcessData(OPRes);
      }
      catch (Exception ex)
      {
        Log.Logger.Error(ex, $"{Method} {Path}");
      }
    }
  }
}
