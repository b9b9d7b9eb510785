using System.Collections.Generic;
using opaccelerlib.NetService.Model;
using opaccelerlib.OPResponse.Model;
using RestSharp;

namespace opaccelerlib.NetService
{
  /// <summary>
  /// The game library: the games of one device (0 PC, 1 Android), or all games when the device is null.
  /// </summary>
  public class NetGameList : OPNetBase
  {
    public int? GameDevice { get; private set; }
    public List<OPGameInfo> Games { get; private set; }

    protected override void ProcessData(OPNetResponseBase res)
    {
      if (res.Data != null && res.Code == 1)
        Games = res.Data["list"]?.ToObject<List<OPGameInfo>>();
    }

    public override object GetPostBody()
    {
      return new { gameDevice = GameDevice };
    }

    public NetGameList(int? gameDevice)
    {
      GameDevice = gameDevice;
      ContentType = "application/json";
      Path = "/pcapi/game/game/list";
      Method = Method.Post;
    }
  }
}
