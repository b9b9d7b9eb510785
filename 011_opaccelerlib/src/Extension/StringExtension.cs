/*
 * Wraps string.IsNullOrWhiteSpace as an extension, callable on null references too.
 */
namespace opaccelerlib.Extension
{
  public static class StringExtension
  {
    public static bool IsNullOrWhiteSpace(this string value)
    {
      return string.IsNullOrWhiteSpace(value);
    }
  }
}
