/*
 * Thin wrappers over Newtonsoft.Json with default settings: ScriptDeserialize parses JSON into T,
 * and GetSerialization writes any object with the given Formatting.
 */
using Newtonsoft.Json;

namespace updater.Tools
{
    public static class SerializationHelper
    {
        public static T ScriptDeserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string GetSerialization(object obj, Formatting formatting)
        {
            return JsonConvert.SerializeObject(obj, formatting);
        }
    }
}
