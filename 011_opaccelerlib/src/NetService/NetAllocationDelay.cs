using RestSharp;

namespace opaccelerlib.NetService
{
  /// <summary>
  /// Reports the delay measured to the node an acceleration uses: delay and centerDelay in ms, node as
  /// "ip:port", alternatives as the JSON list of the other nodes measured with it (or "").
  /// </summary>
  public class NetAllocationDelay : OPNetBase
  {
    private readonly object _body;

    public override object GetPostBody()
    {
      return _body;
    }

    public NetAllocationDelay(string pkg, string nodeId, string node, string ip, long delay, long centerDelay, string alternatives = "")
    {
      _body = new
      {
        packagename = pkg,
        node_id = nodeId,
        node,
        ip,
        delay,
        center_delay = centerDelay,
        alternatives
      };
      ContentType = "application/json";
      Path = "/pcapi/dradevo_pc/game/op/allocation/delay";
      Method = Method.Post;
    }
  }
}
