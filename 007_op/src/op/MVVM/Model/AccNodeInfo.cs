using opaccelerlib.NetService.Model;
using System.Collections.Generic;

namespace op.MVVM.Model
{
    /// <summary>
    /// A node as measured from here: Delay in ms (-1 unreachable), TotalDelay adding the server's delay (largest
    /// when unreachable), Server the real region it stands in.
    /// </summary>
    public class LocalGameNode
    {
        public GameNodeInfo GameNodeInfo { get; set; }
        public long Delay { get; set; }
        public long TotalDelay { get; set; }
        public string Server { get; set; }
    }

    /// <summary>
    /// The node a PC game was last accelerated through.
    /// </summary>
    public class PCHistoryNodeInfo
    {
        public string IP { get; set; }
        public string Area { get; set; }
        public string GameNodeID { get; set; }
    }

    /// <summary>
    /// The nodes of a PC game's area; Msg is for the user when IsSuccess is false.
    /// </summary>
    public class PCGameNodeTaskInfo
    {
        public bool IsSuccess { get; set; }
        public string Msg { get; set; }
        public GameNodeInfo DLNode { get; set; }
        public GameNodeInfo CFNode { get; set; }
        public GameNodeInfo SINode { get; set; }
        public List<GameNodeInfo> Nodes { get; set; }
    }
}
