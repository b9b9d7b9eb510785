// Stand-in for Alampy.ManagedMmkv (the package wraps a native memory-mapped store and is not served here).
// Each store is one JSON file under the folder given to Init; every call re-reads the file under an
// exclusive lock, so processes that open the same store see each other's writes. The crypt key and the log
// level are accepted and not applied.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace Alampy.ManagedMmkv
{
    public enum MmkvMode { MultiProcess }

    public enum MmkvLogLevel { Debug }

    public class Mmkv
    {
        private static string _root;
        private readonly string _file;

        private Mmkv(string file) { _file = file; }

        public static void Init(string rootPath, MmkvLogLevel logLevel = MmkvLogLevel.Debug)
        {
            Directory.CreateDirectory(rootPath);
            _root = rootPath;
        }

        public static Mmkv Default(MmkvMode mode, string cryptKey)
        {
            if (_root == null) throw new InvalidOperationException("Mmkv.Init must be called first");
            return new Mmkv(Path.Combine(_root, "mmkv.default.json"));
        }

        public bool TryGetString(string key, out string value)
        {
            string found = null;
            Update(d => d.TryGetValue(key, out found), false);
            value = found;
            return found != null;
        }

        public string GetStringOrDefault(string key, string defaultValue)
            => TryGetString(key, out var value) ? value : defaultValue;

        public void Set(string key, string value) => Update(d => d[key] = value, true);

        public void RemoveAll(IEnumerable<string> keys) => Update(d => { foreach (var k in keys) d.Remove(k); }, true);

        public void Clear() => Update(d => d.Clear(), true);

        private void Update(Action<Dictionary<string, string>> action, bool write)
        {
            using var stream = Open();
            var text = new StreamReader(stream).ReadToEnd();
            var data = JsonConvert.DeserializeObject<Dictionary<string, string>>(text) ?? new Dictionary<string, string>();
            action(data);
            if (!write) return;
            stream.Position = 0;
            stream.SetLength(0);
            using var writer = new StreamWriter(stream);
            writer.Write(JsonConvert.SerializeObject(data));
        }

        private FileStream Open()
        {
            for (var attempt = 0; ; attempt++)
            {
                try { return new FileStream(_file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) when (attempt < 200) { Thread.Sleep(10); }
            }
        }
    }
}
