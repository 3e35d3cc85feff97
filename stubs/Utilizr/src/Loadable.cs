// Stand-in for Utilizr's Loadable<T> (the maker's settings base class): one shared instance per type, kept as JSON.
using System;
using System.IO;
using Newtonsoft.Json;

namespace Utilizr
{
    /// <summary>
    /// Loads from getLoadPath() when that file exists, else from the embedded resource EmbeddedResourceName in T's
    /// assembly, else from the resource "&lt;T's full name&gt;.json", else a new T. The text passes through
    /// CustomDeserializeStep on the way in and CustomSerializeStep on the way out; ReadOnly objects are never written.
    /// </summary>
    public abstract class Loadable<T> where T : Loadable<T>, new()
    {
        private static readonly object _instanceLock = new object();
        private static T _instance;

        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static T Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    return _instance ??= Load();
                }
            }
        }

        public static void ReloadInstance()
        {
            lock (_instanceLock)
            {
                _instance = Load();
            }
        }

        public static void SaveInstance()
        {
            Instance.Save();
        }

        /// <summary>
        /// Saves the shared instance on the thread pool.
        /// </summary>
        public static void SaveInstanceAsync() => Instance.SaveAsync();

        /// <summary>
        /// Raised after the object has been written.
        /// </summary>
        public event EventHandler Saved;

        /// <summary>
        /// The file the object is kept in.
        /// </summary>
        [JsonIgnore]
        public string LoadPath => getLoadPath();

        [JsonIgnore]
        public virtual string EmbeddedResourceName => null;

        [JsonIgnore]
        public virtual bool ReadOnly => false;

        protected virtual string CustomDeserializeStep(string source) { return source; }

        protected virtual string CustomSerializeStep(string source) { return source; }

        protected abstract string getLoadPath();

        public void Save(string reason = null)
        {
            if (ReadOnly)
                throw new InvalidOperationException($"{typeof(T).Name} is read only and is never saved.");

            var text = CustomSerializeStep(JsonConvert.SerializeObject(this, Formatting.Indented, _settings));
            var path = getLoadPath();
            // Written under the lock that loading holds, so that a load never reads a file half written.
            lock (_instanceLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, text);
            }
            Saved?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Saves on the thread pool; completed gets the exception that stopped the save, or null.
        /// </summary>
        public void SaveAsync(string reason = null, Action<Exception> completed = null)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                Exception error = null;
                try
                {
                    Save(reason);
                }
                catch (Exception ex)
                {
                    error = ex;
                    if (completed == null)
                        throw;
                }
                completed?.Invoke(error);
            });
        }

        private static T Load()
        {
            var loaded = new T();
            var text = ReadSource(loaded);
            if (text != null)
                JsonConvert.PopulateObject(loaded.CustomDeserializeStep(text), loaded, _settings);
            return loaded;
        }

        private static string ReadSource(T loaded)
        {
            var path = loaded.getLoadPath();
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                return File.ReadAllText(path);

            foreach (var resource in new[] { loaded.EmbeddedResourceName, typeof(T).FullName + ".json" })
            {
                if (string.IsNullOrEmpty(resource))
                    continue;

                using (var stream = typeof(T).Assembly.GetManifestResourceStream(resource))
                {
                    if (stream == null)
                        continue;

                    using (var reader = new StreamReader(stream))
                        return reader.ReadToEnd();
                }
            }
            return null;
        }
    }
}
