using System.Collections.Generic;
using opaccelerlib.NetService.Model;

namespace op.MVVM.Model
{
    /// <summary>
    /// 本地节点选择数据类型，主要兼容客户端需要特殊处理的内容
    /// </summary>

    public class LocalOPGameSource
    {
        /// <summary>
        /// 服务器分组名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 节点列表
        /// </summary>
        public List<LocalOPGameInfo> LocalOPGameInfos { get; set; }

    }

}
