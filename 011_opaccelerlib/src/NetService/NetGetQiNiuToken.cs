using opaccelerlib.NetService.Model;
using opaccelerlib.OPResponse.Model;
using RestSharp;

namespace opaccelerlib.NetService
{
  /// <summary>
  /// Asks the server for a token to upload a file (a log archive) to the file store.
  /// </summary>
  public class NetGetQiNiuToken : OPNetBase
  {
    public QiNiuToken QiNiuToken { get; private set; }

    protected override void ProcessData(OPNetResponseBase res)
    {
      if (res.Data != null && res.Code == 1)
        QiNiuToken = res.Data.ToObject<QiNiuToken>();
    }

    public NetGetQiNiuToken()
    {
      Path = "/pcapi/upload/qiniu/token";
      Method = Method.Post;
    }
  }
}
