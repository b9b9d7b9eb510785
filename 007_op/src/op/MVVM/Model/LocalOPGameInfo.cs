using opaccelerlib.NetService.Model;
using System.Collections.Generic;

namespace op.MVVM.Model
{
    /// <summary>
    /// One selectable node row; NodeInfo, DLNodeInfo and SINodeInfo are passed together when
    /// starting through a node.
    /// </summary>
    public class LocalOPGameInfo
    {
        /// <summary>
        /// 节点数据类型，节点加速 需要这个参数
        /// </summary>
        public GameNodeInfo NodeInfo { get; set; }
        /// <summary>
        /// 下载节点信息，节点加速 需要这个参数
        /// </summary>
        public GameNodeInfo DLNodeInfo { get; set; }

        /// <summary>
        /// SI节点信息，节点加速 需要这个参数
        /// </summary>
        public GameNodeInfo SINodeInfo { get; set; }
        /// <summary>
        /// 其他节点数据类型，节点加速 需要这个参数
        /// </summary>
        public List<OPNodeInfo> MinorNodes { get; set; }

        /// <summary>
        /// 节点名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 节点ID
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// 是否是vip节点
        /// </summary>
        public bool IsVip { get; set; }

    }
}
