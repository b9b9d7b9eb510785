/*
 * Holds one feedback record for BI. The constructor copies its ten arguments unchanged and sets
 * the event name, so feed_type and feed_tags must already be text when passed in.
 */
namespace opaccelerlib.OpLog.Model
{
  /// <summary>
  /// A feedback the server took, with the machine's graphics cards and the game it concerns.
  /// </summary>
  public class FeedBackEvent : VoEvent
  {
    public bool is_acc { get; set; }
    public bool is_vm { get; set; }
    public string feed_type { get; set; }
    public string game_name { get; set; }
    public string package_name { get; set; }
    public string gpu_info { get; set; }
    public string acc_game_name { get; set; }
    public string content { get; set; }
    public string acc_id { get; set; }
    public string feed_tags { get; set; }

    public FeedBackEvent(bool is_acc, bool is_vm, string feed_type, string game_name, string package_name, string gpu_info, string acc_game_name, string content, string acc_id, string feed_tags)
    {
      // opevent comes from the VoEvent base and names the record once it is serialized; every
      // property stays settable after construction.
      opevent = "feedback";
      this.is_acc = is_acc;
      this.is_vm = is_vm;
      this.feed_type = feed_type;
      this.game_name = game_name;
      this.package_name = package_name;
      this.gpu_info = gpu_info;
      this.acc_game_name = acc_game_name;
      this.content = content;
      this.acc_id = acc_id;
      this.feed_tags = feed_tags;
    }
  }
}
