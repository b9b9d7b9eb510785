using opaccelerlib.NetService.Model;
using opaccelerlib.OPResponse.Model;
using RestSharp;

namespace opaccelerlib.NetService
{
  /// <summary>
  /// One game's detail by its ID; GameInfo stays null unless the server answers with code 1 and the game.
  /// </summary>
  public class NetGameDetail : OPNetBase
  {
    public int ID { get; private set; }
    public OPGameInfo GameInfo { get; private set; }

    protected override void ProcessData(OPNetResponseBase res)
    {
      if (res.Data != null && res.Code == 1)
        GameInfo = res.Data.ToObject<OPGameInfo>();
    }

    public override object GetPostBody()
    {
      return new { id = ID };
    }

    public NetGameDetail(int id)
    {
      ID = id;
      ContentType = "application/json";
      Path = "/pcapi/game/game/detail";
      Method = Method.Post;
    }
  }
}
