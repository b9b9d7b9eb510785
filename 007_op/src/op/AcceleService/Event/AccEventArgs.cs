using op.AcceleService.Model;
using op.MVVM.Model.Enum;
using opaccelerlib.NetService.Model;
using System;

namespace op.AcceleService.Event
{
    /// <summary>
    /// A step of an acceleration: its game and node, the message for the user, the status and progress (0-100), and
    /// whether a stop may leave the game's page.
    /// </summary>
    public class AccelerateEventArgs : EventArgs
    {
        public AccelerateEventArgs(OPGameInfo gameInfo, GameNodeInfo node, string msg, AccStatus status, int progress = 0, bool jumpPage = false)
        {
            (GameInfo, Node, Message, Status, Progress, JumpPage) = (gameInfo, node, msg, status, progress, jumpPage);
        }

        public OPGameInfo GameInfo { get; }
        public GameNodeInfo Node { get; }
        public string Message { get; }
        public AccStatus Status { get; }
        public int Progress { get; }
        public bool JumpPage { get; }
    }

    public class GameFlowEventArgs : EventArgs
    {
        public GameFlowInfo GameFlowInfo { get; set; }
    }
}
