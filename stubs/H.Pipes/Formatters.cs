// Stand-in for H.Formatters and H.Formatters.Newtonsoft.Json: turns a pipe message's bytes into the message.
using System.Text;
using Newtonsoft.Json;

namespace H.Formatters
{
    public interface IFormatter
    {
        T Deserialize<T>(byte[] bytes);
    }

    /// <summary>
    /// Each message is one UTF-8 JSON document.
    /// </summary>
    public class NewtonsoftJsonFormatter : IFormatter
    {
        public T Deserialize<T>(byte[] bytes) => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes));
    }
}
