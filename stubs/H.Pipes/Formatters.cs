// Stand-in for H.Formatters and H.Formatters.Newtonsoft.Json: turns a pipe message into bytes and back.
using System.Text;
using Newtonsoft.Json;

namespace H.Formatters
{
    public interface IFormatter
    {
        byte[] Serialize(object obj);
        T Deserialize<T>(byte[] bytes);
    }

    /// <summary>
    /// Each message is one UTF-8 JSON document.
    /// </summary>
    public class NewtonsoftJsonFormatter : IFormatter
    {
        public byte[] Serialize(object obj) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj));

        public T Deserialize<T>(byte[] bytes) => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes));
    }
}
