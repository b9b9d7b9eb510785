using op.MVVM.Model;
using opaccelerlib;
using opaccelerlib.Extension;
using opaccelerlib.NetService;
using opaccelerlib.NetService.Model;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace op.MVVM
{
    /// <summary>
    /// The acceleration nodes of the games.
    /// </summary>
    public class GameNodeViewModel
    {
        /// <summary>
        /// The game whose nodes the node window lists: the game of the detail page.
        /// </summary>
        public OPGameBaseInfo CurrentGameInfo { get; set; }

        /// <summary>
        /// The game's node areas from the API server, on a worker thread. IsSuccess is false with a message for
        /// the user when the server cannot be reached or refuses.
        /// </summary>
        public Task<GameOPNodeTaskInfo> GetOPGameNodes(OPGameInfo game)
        {
            return Task.Run(() =>
            {
                var req = new NetGetOPNodeList(game.PackageName);
                req.Fire();
                if (req.OPRes == null)
                    return new GameOPNodeTaskInfo { IsSuccess = false, Msg = "网络连接失败，请稍后重试" };
                if (req.OPRes.Code != 1)
                    return new GameOPNodeTaskInfo { IsSuccess = false, Msg = req.OPRes.Msg };
                return new GameOPNodeTaskInfo { IsSuccess = true, VipNodes = req.NodesRes?.VipNodes, CommonNodes = req.NodesRes?.CommonNodes };
            });
        }

        /// <summary>
        /// The nodes of one area of a PC game from the API server, as GetOPGameNodes does for Android games.
        /// </summary>
        public Task<PCGameNodeTaskInfo> GetPcGameNodes(OPGameInfo game, string area)
        {
            return Task.Run(() =>
            {
                var req = new NetGetPcGameNodes(game.ID, area);
                req.Fire();
                if (req.OPRes == null)
                    return new PCGameNodeTaskInfo { Msg = "网络连接失败，请稍后重试" };
                var res = req.NodesRes;
                if (req.OPRes.Code != 1 || res == null)
                    return new PCGameNodeTaskInfo { Msg = req.OPRes.Msg };
                return new PCGameNodeTaskInfo { IsSuccess = true, DLNode = res.DLNode, CFNode = res.CFNode, SINode = res.SINode, Nodes = res.Nodes ?? new List<GameNodeInfo>() };
            });
        }

        /// <summary>
        /// Measures the nodes from here, all at once (a TCP connect to each node's port): with reachableOnly the
        /// unreachable ones are left out. Every node serves both acceleration modes.
        /// </summary>
        public List<LocalGameNode> GetLocalNode(List<GameNodeInfo> nodes, int accModeType, bool reachableOnly)
        {
            var ping = new PingHelper();
            var measured = nodes.AsParallel().AsOrdered().Select(n =>
            {
                var delay = ping.GetPing(n.IP, "443", n.Port.ToString(), 2, 1000, PingProtocol.Tcp).Average;
                return new LocalGameNode { GameNodeInfo = n, Delay = delay, TotalDelay = delay < 0 ? long.MaxValue : delay + n.Delay, Server = n.RegionReal };
            }).ToList();
            return reachableOnly ? measured.FindAll(x => x.Delay >= 0) : measured;
        }

        public void SetPcGameLastNode(OPGameInfo game, string ip, string area, string nodeId)
        {
            OPNetGlobalSetting.MK?.Set($"pc_last_node_{game.ID}", new PCHistoryNodeInfo { IP = ip, Area = area, GameNodeID = nodeId }.GetSerialization());
        }

        /// The node the PC game was last accelerated through, null when none was kept.
        public PCHistoryNodeInfo GetPcGameLastNode(OPGameInfo game) => AppSettingViewModel.Read<PCHistoryNodeInfo>($"pc_last_node_{game?.ID}");

        public void SetOPGameLastNode(OPGameInfo game, OPHistoryNodeInfo node)
        {
            OPNetGlobalSetting.MK?.Set($"op_last_node_{game.ID}", node.GetSerialization());
        }

        /// The node the Android game was last accelerated through, null when none was kept.
        public OPHistoryNodeInfo GetOPGameLastNode(OPGameInfo game) => AppSettingViewModel.Read<OPHistoryNodeInfo>($"op_last_node_{game?.ID}");
    }
}
