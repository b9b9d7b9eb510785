using System.Collections.Generic;
using opaccelerlib.Extension;
using opaccelerlib.NetService.Model;

namespace opaccelerlib.OpLog.Model
{
  /// How a start came about: the action, the page and where the game was exposed.
  public class BIGameStartImportInfo
  {
    public string start_action { get; }
    public string start_page { get; }
    public string start_expose { get; }

    public BIGameStartImportInfo(BIStartActionType action, BIAppPage page, string exposeSite)
    {
      start_action = action.GetDescription();
      start_page = page.GetDescription();
      start_expose = exposeSite;
    }
  }

  /// An acceleration start and how it ended (status, message, node), with what the client knew of the game.
  public class GameStartEvent : VoEvent
  {
    public BIGameStartImportInfo import { get; }
    public string page { get; }
    public string area_type { get; }
    public string expose_site { get; }
    public string expose_sort { get; }
    public string game_path { get; }
    public string is_dl_game { get; }
    public string is_package_exists { get; }
    public string is_in_list { get; }
    public string status { get; }
    public string msg { get; }
    public string game_name { get; }
    public string package_name { get; }
    public string terminal { get; }
    public string area { get; }
    public string remark { get; }
    public int game_id { get; }
    public string[] reserved { get; }
    public string node_ip { get; }
    public string status_type { get; }

    public GameStartEvent(BIGameStartImportInfo import, string page, string area_type, string expose_site, string expose_sort,
      string game_path, string is_dl_game, string is_package_exists, string is_in_list, string status, string msg,
      string game_name, string package_name, string terminal, string area, string remark, int game_id,
      string reserved1, string reserved2, string reserved3, string node_ip, string status_type)
    {
      opevent = "game_start";
      (this.import, this.page, this.area_type, this.expose_site, this.expose_sort) = (import, page, area_type, expose_site, expose_sort);
      (this.game_path, this.is_dl_game, this.is_package_exists, this.is_in_list) = (game_path, is_dl_game, is_package_exists, is_in_list);
      (this.status, this.msg, this.game_name, this.package_name, this.terminal) = (status, msg, game_name, package_name, terminal);
      (this.area, this.remark, this.game_id, this.node_ip, this.status_type) = (area, remark, game_id, node_ip, status_type);
      reserved = new[] { reserved1, reserved2, reserved3 };
    }
  }

  /// A PC acceleration stopped by the user: how long the stop took (ms) and on which node.
  public class EndGameEvent : VoEvent
  {
    public string stop_time { get; }
    public string node_ip { get; }
    public string game_name { get; }
    public string package_name { get; }
    public string terminal { get; }
    public string area { get; }
    public string remark { get; }
    public int game_id { get; }

    public EndGameEvent(string stop_time, string node_ip, string game_name, string package_name, string terminal, string area,
      string remark, int game_id)
    {
      opevent = "end_game";
      (this.stop_time, this.node_ip, this.game_name, this.package_name) = (stop_time, node_ip, game_name, package_name);
      (this.terminal, this.area, this.remark, this.game_id) = (terminal, area, remark, game_id);
    }
  }

  /// A node measured for a dispatch: "ip:port", the delay measured here and the server's, ms.
  public class BIDispatchNode
  {
    public string node { get; }
    public long delay { get; }
    public long center_delay { get; }
    public string id { get; }
    public string ip { get; }
    public int port { get; }

    public BIDispatchNode(string node, long delay, long center_delay, string id, string ip, int port)
    {
      (this.node, this.delay, this.center_delay, this.id, this.ip, this.port) = (node, delay, center_delay, id, ip, port);
    }
  }

  /// The node an Android acceleration was dispatched to, and the others measured with it.
  public class DispatchNodeEvent : VoEvent
  {
    public int game_id { get; }
    public string package_name { get; }
    public BIDispatchNode node { get; }
    public List<BIDispatchNode> alternatives { get; }

    public DispatchNodeEvent(OPGameInfo game, BIDispatchNode node, List<BIDispatchNode> alternatives)
    {
      opevent = "dispatch_node";
      (game_id, package_name, this.node, this.alternatives) = (game?.ID ?? 0, game?.PackageName, node, alternatives);
    }
  }

  /// A running acceleration: state, how long its start took (ms) and how long it has run (s).
  public class BIGameAcc
  {
    public int game_id { get; }
    public string game_name { get; }
    public string node_ip { get; }
    public string state { get; }
    public string area { get; }
    public bool success { get; }
    public string msg { get; }
    public int start_time { get; }
    public long duration { get; }
    public int code { get; }

    public BIGameAcc(OPGameInfo game, GameNodeInfo node, string state, string area, bool success, string msg, int start_time,
      long duration, int code)
    {
      (game_id, game_name, node_ip) = (game?.ID ?? 0, game?.Name, node?.IP);
      (this.state, this.area, this.success, this.msg, this.start_time, this.duration, this.code) = (state, area, success, msg, start_time, duration, code);
    }
  }

  /// The heartbeat of a running acceleration, sent every interval ms.
  public class GameBeat : VoEvent
  {
    public BIGameAcc acc { get; }
    public double interval { get; }

    public GameBeat(BIGameAcc acc, double interval)
    {
      opevent = "game_beat";
      (this.acc, this.interval) = (acc, interval);
    }
  }

  /// A running acceleration's traffic in MB: totals since the start and the last interval's (ms), its rate (kbit/s)
  /// and the nodes' check times.
  public class GameFlowEvent : VoEvent
  {
    public string game_id { get; }
    public string game_name { get; }
    public string node_ip { get; }
    public string area { get; }
    public long[] total_flow { get; }
    public long[] current_flow { get; }
    public double interval { get; }
    public int rate { get; }
    public string download_delay { get; }
    public string game_delay { get; }
    public string region { get; }

    /// Each flow is given as total, game, download, limited.
    public GameFlowEvent(string game_id, string game_name, string node_ip, string area,
      long total, long totalGame, long totalDownload, long totalLimit,
      long current, long currentGame, long currentDownload, long currentLimit,
      double interval, int rate, string download_delay, string game_delay, string region)
    {
      opevent = "game_flow";
      (this.game_id, this.game_name, this.node_ip, this.area) = (game_id, game_name, node_ip, area);
      total_flow = new[] { total, totalGame, totalDownload, totalLimit };
      current_flow = new[] { current, currentGame, currentDownload, currentLimit };
      (this.interval, this.rate, this.download_delay, this.game_delay, this.region) = (interval, rate, download_delay, game_delay, region);
    }
  }
}
