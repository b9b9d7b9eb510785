using opaccelerlib.NetService.Enum;
using RestSharp;

namespace opaccelerlib.NetService
{
  /// <summary>
  /// Sends one user feedback (a problem report, an uninstall's reasons) to the server; OPRes.Code 1 means taken.
  /// </summary>
  public class NetFeedback : OPNetBase
  {
    private readonly object body;

    /// <param name="tags">the chosen reasons, "_"-joined</param>
    /// <param name="fileUrl">where the uploaded logs are, or ""</param>
    /// <param name="platform">the reporting platform (2: the PC client)</param>
    /// <param name="hopeContact">1 when the user wants to be contacted</param>
    public NetFeedback(GameFeedBackType type, string content, string tags, string contact, string gameName, string packageName, string fileUrl, int platform, int hopeContact, string images)
    {
      body = new
      {
        type = (int)type,
        content,
        tags,
        contact,
        game_name = gameName,
        package_name = packageName,
        file_url = fileUrl,
        platform,
        hope_contact = hopeContact,
        images,
      };
      ContentType = "application/json";
      Path = "/pcapi/feedback/add";
      Method = Method.Post;
    }

    public override object GetPostBody()
    {
      return body;
    }
  }
}
