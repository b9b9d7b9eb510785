using System.Collections.Generic;
using Newtonsoft.Json;
using opaccelerlib.NetService.Model;
using opaccelerlib.OPResponse.Model;
using RestSharp;

namespace opaccelerlib.NetService
{
  /// <summary>
  /// The nodes of one area of a PC game, with its download (DL, CF) and login (SI) nodes; NodesRes stays null
  /// unless the server answers with code 1.
  /// </summary>
  public class NetGetPcGameNodes : OPNetBase
  {
    public class PcNodesRes
    {
      [JsonProperty(PropertyName = "dlNode")]
      public GameNodeInfo DLNode { get; set; }
      [JsonProperty(PropertyName = "cfNode")]
      public GameNodeInfo CFNode { get; set; }
      [JsonProperty(PropertyName = "siNode")]
      public GameNodeInfo SINode { get; set; }
      [JsonProperty(PropertyName = "nodes")]
      public List<GameNodeInfo> Nodes { get; set; }
    }

    private readonly object _body;
    public PcNodesRes NodesRes { get; private set; }

    protected override void ProcessData(OPNetResponseBase res)
    {
      if (res.Data != null && res.Code == 1)
        NodesRes = res.Data.ToObject<PcNodesRes>();
    }

    public override object GetPostBody() => _body;

    public NetGetPcGameNodes(int gameId, string area)
    {
      _body = new { id = gameId, area };
      ContentType = "application/json";
      Path = "/pcapi/dradevo_pc/game/pc/area/node";
      Method = Method.Post;
    }
  }
}
