using RestSharp;

namespace opaccelerlib.NetService
{
  /// <summary>
  /// The size of a file to download, asked with HEAD at its own address; 0 when unknown or unreachable.
  /// </summary>
  public class NetHeadRequest : OPNetBase
  {
    public long ContentLength => CurrentResponse?.ContentLength ?? 0;

    public NetHeadRequest(string url)
    {
      Path = url;
      Method = Method.Head;
    }
  }
}
