// Stand-in for the product's API server: the JSON file that holds its data, read afresh for every request.
using System.Text.Json.Nodes;

namespace ApiServer
{
    public class DataStore
    {
        private readonly string _file;
        private readonly object _lock = new();

        public DataStore(string file) { _file = file; }

        /// The folder of the data file, where uploaded files are kept and which holds the "images" folder.
        public string Folder => Path.GetDirectoryName(Path.GetFullPath(_file));

        /// The data file as it is now.
        public JsonObject Read()
        {
            lock (_lock)
                return File.Exists(_file) ? JsonNode.Parse(File.ReadAllText(_file)).AsObject() : new JsonObject();
        }

        /// Appends an item to the named list in the data file.
        public void Append(string list, JsonNode item)
        {
            lock (_lock)
            {
                var data = Read();
                if (data[list] is not JsonArray items)
                    data[list] = items = new JsonArray();
                items.Add(item);
                File.WriteAllText(_file, data.ToJsonString());
            }
        }
    }
}
