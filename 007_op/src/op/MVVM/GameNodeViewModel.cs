using op.MVVM.Model;
using opaccelerlib.NetService;
using opaccelerlib.NetService.Model;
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
    }
}
