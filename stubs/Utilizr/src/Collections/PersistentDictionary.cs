// Stand-in for Utilizr.Collections.PersistentDictionary<T> (the maker's collections): a dictionary kept in a JSON file.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Utilizr.Info;

namespace Utilizr.Collections
{
    /// <summary>
    /// The store is the file &lt;name&gt; under AppInfo.DataDirectory, rewritten on every change. Opening a store that
    /// will not load throws; truncate starts it empty instead.
    /// </summary>
    public class PersistentDictionary<T>
    {
        private readonly string _path;
        private readonly Dictionary<string, T> _items;

        public PersistentDictionary(string name, bool truncate)
        {
            _path = Path.Combine(AppInfo.DataDirectory, name);
            _items = !truncate && File.Exists(_path)
                ? JsonConvert.DeserializeObject<Dictionary<string, T>>(File.ReadAllText(_path))
                : new Dictionary<string, T>();
        }

        public T this[string key]
        {
            get { lock (_items) return _items[key]; }
            set
            {
                lock (_items)
                {
                    _items[key] = value;
                    Save();
                }
            }
        }

        public bool ContainsKey(string key)
        {
            lock (_items)
                return _items.ContainsKey(key);
        }

        public void Clear()
        {
            lock (_items)
            {
                _items.Clear();
                Save();
            }
        }

        public bool TryGetValue(string key, out T value)
        {
            lock (_items)
                return _items.TryGetValue(key, out value);
        }

        public void Add(string key, T value)
        {
            lock (_items)
            {
                _items.Add(key, value);
                Save();
            }
        }

        public bool Remove(string key)
        {
            lock (_items)
            {
                var removed = _items.Remove(key);
                Save();
                return removed;
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, JsonConvert.SerializeObject(_items));
        }
    }
}
