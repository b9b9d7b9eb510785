namespace op.MVVM.Model
{
    /// <summary>
    /// 加速历史记录，主要是为了保存加速节点
    /// </summary>
    public class OPHistoryNodeInfo
    {

        /// <summary>
        /// 当前加速节点
        /// </summary>
        public string Node { get; set; }
        /// <summary>
        /// 当前游戏id
        /// </summary>
        public string GameID { get; set; }

        /// <summary>
        /// 当前游戏加速节点是不是vip节点
        /// </summary>

        public bool IsVipNode { get; set; }
    }
}
