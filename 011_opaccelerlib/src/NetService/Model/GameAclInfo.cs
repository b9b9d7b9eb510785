namespace opaccelerlib.NetService.Model
{
  /// <summary>
  /// A game's acceleration rules ("acl").
  /// </summary>
  public class GameAclInfo
  {
  }
}
