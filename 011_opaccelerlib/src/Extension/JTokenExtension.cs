using Newtonsoft.Json.Linq;

namespace opaccelerlib.Extension
{
  public static class JTokenExtension
  {
    /// <summary>
    /// The value under key as T, or T's default when the key is missing.
    /// </summary>
    public static T GetJSONValue<T>(this JToken token, string key)
    {
      var value = token?[key];
      return value == null ? default : value.ToObject<T>();
    }
  }
}
