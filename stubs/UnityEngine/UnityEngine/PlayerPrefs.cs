// Stand-in for Unity's PlayerPrefs (engine replaced by a plain .NET stand-in): kept in a JSON file under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "playerprefs.json";

        private static readonly object _lock = new object();
        private static string _loadedFrom;
        private static Store _store = new Store();

        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (_lock)
            {
                int value;
                return Current().Ints.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static void SetInt(string key, int value)
        {
            lock (_lock)
            {
                Store store = Current();
                store.Remove(key);
                store.Ints[key] = value;
            }
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            lock (_lock)
            {
                float value;
                return Current().Floats.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static void SetFloat(string key, float value)
        {
            lock (_lock)
            {
                Store store = Current();
                store.Remove(key);
                store.Floats[key] = value;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            lock (_lock)
            {
                string value;
                return Current().Strings.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (_lock)
            {
                Store store = Current();
                store.Remove(key);
                store.Strings[key] = value ?? string.Empty;
            }
        }

        public static bool HasKey(string key)
        {
            lock (_lock)
            {
                Store store = Current();
                return store.Ints.ContainsKey(key) || store.Floats.ContainsKey(key) || store.Strings.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (_lock)
            {
                Current().Remove(key);
            }
        }

        public static void DeleteAll()
        {
            lock (_lock)
            {
                Current();
                _store = new Store();
            }
        }

        public static void Save()
        {
            lock (_lock)
            {
                Current();
                File.WriteAllText(_loadedFrom, JsonSerializer.Serialize(_store));
            }
        }

        /// <summary>The values of the file under the current persistentDataPath, read again when that folder changed.</summary>
        private static Store Current()
        {
            // Unlike Unity, whose desktop prefs live in the registry or a plist file that does not
            // follow persistentDataPath, this stub keeps all keys in one JSON file inside that
            // folder.
            string path = Path.Combine(Application.persistentDataPath, FileName);
            if (path != _loadedFrom)
            {
                _loadedFrom = path;
                _store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
            }
            return _store;
        }

        private sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();

            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();

            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();

            public void Remove(string key)
            {
                Ints.Remove(key);
                Floats.Remove(key);
                Strings.Remove(key);
            }
        }
    }
}
