/*
 * Holds the acceleration info read from the JSON field "acl".
 */
using Newtonsoft.Json;

namespace opaccelerlib.NetService.Model
{
  public class OPGameSpeedBase
  {
    /* 加速信息 */
    [JsonProperty(PropertyName = "acl")]
    public GameAclInfo Acl { get; set; }
  }
}
