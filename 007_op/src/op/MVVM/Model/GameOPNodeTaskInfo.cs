using opaccelerlib.NetService.Model;

namespace op.MVVM.Model
{
    /// <summary>
    /// 获取游戏节点任务信息
    /// </summary>
    public class GameOPNodeTaskInfo
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }
        /// <summary>
        /// Message shown to the user when IsSuccess is false.
        /// </summary>
        public string Msg { get; set; }
        /// <summary>
        /// Filled by the service but not shown by the node selection window.
        /// </summary>
        public OPNodeInfoArea VipNodes { get; set; }
        /// <summary>
        /// 普通节点
        /// </summary>
        public OPNodeInfoArea CommonNodes { get; set; }
    }
}
