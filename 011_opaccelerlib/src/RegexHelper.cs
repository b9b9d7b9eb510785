using System.Text.RegularExpressions;

namespace opaccelerlib
{
  public static class RegexHelper
  {
    private static readonly Regex Url = new Regex(@"^https?://[^\s/?#]+[^\s]*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// True for an http or https address; a file path, a pack URI or an empty value is not one.
    public static bool IsUrl(string value)
    {
      return value != null && Url.IsMatch(value);
    }
  }
}
