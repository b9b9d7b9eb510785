using Newtonsoft.Json;
using System.Collections.Generic;

namespace opaccelerlib.NetService.Model
{
  /// <summary>
  /// The same shape serves both VIP and common areas. Fields meant for the other category come back
  /// null, so callers must check for null before use.
  /// </summary>
  public class OPNodeInfo
  {
    public OPNodeInfo()
    {
    }

    /// A node made of one game node, as the acceleration reports it.
    public OPNodeInfo(GameNodeInfo node)
    {
      GameNode = node;
    }

    /// The game node's delay as the server measured it.
    [JsonIgnore]
    public long Delay => GameNode?.Delay ?? 0;

    [JsonProperty(PropertyName = "server")]
    public string Server { get; set; }          //节点服务器（仅在VIP分类下使用）
    [JsonProperty(PropertyName = "gameNode")]
    public string GameNodeName { get; set; }    //节点名称（仅在非VIP分类下使用）
    [JsonProperty(PropertyName = "proxys")]
    public GameNodeInfo GameNode { get; set; }    //游戏节点（仅在VIP分类下使用）
    [JsonProperty(PropertyName = "downloadProxy")]
    public GameNodeInfo DownLoadNode { get; set; }//下载节点（仅在非VIP分类下使用）
    [JsonProperty(PropertyName = "loginProxy")]
    public GameNodeInfo LoginNode { get; set; }//登录节点（仅在非VIP分类下使用）
    [JsonProperty(PropertyName = "gpProxy")]
    public GameNodeInfo GpNode { get; set; }//说话节点（仅在非VIP分类下使用）
    [JsonProperty(PropertyName = "proxyList")]
    public List<GameNodeInfo> ProxyList { get; set; }//节点列表（仅在非VIP分类下使用）
  }
}
