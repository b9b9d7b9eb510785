/*
 * Wraps Json.NET's JsonConvert; when the settings argument is left null, Json.NET's default
 * settings apply.
 */
using Newtonsoft.Json;

namespace opaccelerlib
{
  public static class SerializationHelper
  {
    public static T ScriptDeserialize<T>(string json, JsonSerializerSettings settings = null)
    {
      return JsonConvert.DeserializeObject<T>(json, settings);
    }

    public static string GetSerialization(object obj, Formatting formatting, JsonSerializerSettings settings = null)
    {
      return JsonConvert.SerializeObject(obj, formatting, settings);
    }
  }
}
