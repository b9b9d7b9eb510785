/*
 * Asks the server for the node areas of one package with a JSON POST to a fixed path, and keeps
 * the parsed vip and common areas in NodesRes.
 */
using opaccelerlib.ABFrame;
using opaccelerlib.ABFrame.Instance;
using opaccelerlib.ABFrame.Model;
using System.Collections.Generic;

using Serilog;
using System.Runtime;
using opaccelerlib.OPResponse.Model;
using opaccelerlib.NetService.OPResponse;
using RestSharp;

namespace opaccelerlib.NetService
{
  public class NetGetOPNodeList : OPNetBase
  {
    public string PackageName { get; private set; }
    public OPGetOPNodesRes NodesRes { get; private set; }
    protected override void ProcessData(OPNetResponseBase res)
    {
      // Parses only when Data is present and Code is 1; otherwise NodesRes keeps its prior value,
      // null at first.
      if (res.Data != null && res.Code == 1)
      {
        NodesRes = SerializationHelper.ScriptDeserialize<OPGetOPNodesRes>(res.Data.ToString(), null);
      }
    }

    public override object GetPostBody()
    {
      // The single package name is sent inside a one-element list under packagename.
      return new
      {
        packagename = new List<string>() { PackageName}
      };
    }
    public NetGetOPNodeList(string pkg)
    {
      PackageName = pkg;
      ContentType = "application/json";
      Path = "/pcapi/dradevo_pc/game/op/limited/area";
      Method = Method.Post;
    }
  }
}
