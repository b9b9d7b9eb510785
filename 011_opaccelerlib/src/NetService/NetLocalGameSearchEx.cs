/*
 * Sends the local game list to the server in one POST and keeps the parsed game list: the
 * constructor stores the two parameter lists and the route, GetPostBody flattens them into the
 * body, and ProcessData fills GamesRs from a successful response.
 */
using opaccelerlib.ABFrame;
using opaccelerlib.ABFrame.Instance;
using opaccelerlib.ABFrame.Model;
using System;
using System.Collections.Generic;
using System.Linq;

using Serilog;
using System.Runtime;
using System.Reflection;
using opaccelerlib.OPResponse.Model;
using opaccelerlib.NetService.OPResponse.OPLocalGameListRs;
using RestSharp;

namespace opaccelerlib.NetService
{
  public class NetLocalGameSearchEx : OPNetBase
  {
    public List<object> PlatformsParameters { get; private set; }
    public List<string> LocalGameShortcutParameters { get; private set; }

    /* Response */
    public BIGameListRs GamesRs { get; private set; }

    /* Process */
    protected override void ProcessData(OPNetResponseBase res)
    {
      try
      {
        if (res.Data != null && res.Code == 1)
        {
          GamesRs = SerializationHelper.ScriptDeserialize<BIGameListRs>(res.Data.ToString(), null);
        }
      }
      catch(Exception ex)
      {
        // A parse failure is logged under this method's name and swallowed, leaving GamesRs
        // unchanged.
        Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
      }
    }

    public override object GetPostBody()
    {
      // Shortcuts become one comma-joined string, e.g. ["a","b"] gives "a,b", and platforms become
      // a JSON string nested in the body; a null shortcut list makes String.Join throw.
      return new
      {
        shortcut = String.Join(",", LocalGameShortcutParameters),
        platforms = SerializationHelper.GetSerialization(PlatformsParameters, Newtonsoft.Json.Formatting.None, null),
      };
    }

    //shortcut的个数使用platform进行分隔，两个序列应该严格对应
    public NetLocalGameSearchEx(List<object> local_games, List<string> local_game_shortcuts)
    {
      PlatformsParameters = local_games;
      LocalGameShortcutParameters = local_game_shortcuts;
      Method = Method.Post;
      Path = "/pcapi/game/game/list/local";
    }
  }
}
