// Stand-in for Unity's Resources (engine replaced by a plain .NET stand-in): data files from the output's
// Resources folder, prefabs the host registered, blank assets for everything else.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Action<GameObject>> _prefabBuilders = new Dictionary<string, Action<GameObject>>();
        private static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
        private static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        private static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        /// <summary>Stand-in only: says what the prefab at this path holds; it is built once, on its first Load.</summary>
        public static void Register(string path, Action<GameObject> build)
        {
            _prefabBuilders[path] = build;
            _prefabs.Remove(path);
        }

        /// <summary>Stand-in only: forgets every registration and loaded asset (for tests; Player.Reset calls it).</summary>
        public static void Reset()
        {
            _prefabBuilders.Clear();
            _prefabs.Clear();
            _assets.Clear();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == typeof(Object))
            {
                if (_prefabBuilders.ContainsKey(path))
                {
                    return Prefab(path);
                }
                return LoadText(path);
            }
            if (systemTypeInstance == typeof(TextAsset))
            {
                return LoadText(path);
            }
            // An unregistered path still yields an empty prefab named after the path's last
            // segment, where Unity returns null for an asset it cannot find.
            if (systemTypeInstance == typeof(GameObject))
            {
                return Prefab(path);
            }
            if (typeof(Component).IsAssignableFrom(systemTypeInstance))
            {
                GameObject prefab = Prefab(path);
                Component component = prefab.GetComponent(systemTypeInstance);
                // For an unregistered path, the missing component is added to that empty prefab
                // and filled with placeholders, so a component type never loads as null there,
                // unlike Unity.
                if (component == null && !_prefabBuilders.ContainsKey(path))
                {
                    component = prefab.AddComponent(systemTypeInstance);
                    Placeholders.Fill(component);
                }
                return component;
            }
            // Any other type gives a blank instance of it, one per type and path until the cache
            // is cleared, where Unity gives null when nothing is at the path.
            return BlankAsset(path, systemTypeInstance);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> result = new List<T>();
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)))
            {
                foreach (string assetPath in TextPathsUnder(path))
                {
                    result.Add((T)(Object)LoadText(assetPath));
                }
            }
            else if (typeof(T) != typeof(GameObject) && !typeof(Component).IsAssignableFrom(typeof(T)))
            {
                // Art: a blank asset for each file of the folder (the images, sounds and fonts packaged there).
                foreach (string assetPath in TextPathsUnder(path))
                {
                    result.Add((T)BlankAsset(assetPath, typeof(T)));
                }
            }
            // Prefabs and components come only from registered paths, matched by exact path,
            // folder prefix or an empty path, in ordinal order; files on disk give none here,
            // while Unity's LoadAll reads the folder's assets.
            if (typeof(T) == typeof(GameObject) || typeof(Component).IsAssignableFrom(typeof(T)))
            {
                List<string> registered = new List<string>(_prefabBuilders.Keys);
                registered.Sort(StringComparer.Ordinal);
                foreach (string prefabPath in registered)
                {
                    if (prefabPath == path || path.Length == 0 || prefabPath.StartsWith(path.TrimEnd('/') + "/", StringComparison.Ordinal))
                    {
                        T asset = typeof(T) == typeof(GameObject) ? (T)(Object)Prefab(prefabPath) : Prefab(prefabPath).GetComponent<T>();
                        if (asset != null)
                        {
                            result.Add(asset);
                        }
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns nothing here, while Unity returns an AsyncOperation to wait on.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
            // Loaded assets are forgotten; whoever still holds one keeps it, the next Load makes a fresh one.
            _prefabs.Clear();
            _assets.Clear();
        }

        private static string LastSegment(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash < 0 ? path : path.Substring(slash + 1);
        }

        private static GameObject Prefab(string path)
        {
            GameObject prefab;
            if (_prefabs.TryGetValue(path, out prefab) && prefab)
            {
                return prefab;
            }
            prefab = GameObject.CreateAsset(LastSegment(path));
            Action<GameObject> build;
            if (_prefabBuilders.TryGetValue(path, out build))
            {
                build(prefab);
                foreach (Component component in prefab.GetComponentsInChildren<Component>(true))
                {
                    Placeholders.Fill(component);
                }
            }
            _prefabs[path] = prefab;
            return prefab;
        }

        private static TextAsset LoadText(string path)
        {
            string key = typeof(TextAsset).Name + ":" + path;
            Object cached;
            if (_assets.TryGetValue(key, out cached))
            {
                return (TextAsset)cached;
            }
            string file = FindFile(path);
            if (file == null)
            {
                return null;
            }
            TextAsset asset = new TextAsset(File.ReadAllBytes(file));
            asset.name = LastSegment(path);
            _assets[key] = asset;
            return asset;
        }

        /// <summary>The file Resources/path with any extension, or null.</summary>
        private static string FindFile(string path)
        {
            string full = Path.Combine(Root, path);
            string folder = Path.GetDirectoryName(full);
            if (!Directory.Exists(folder))
            {
                return null;
            }
            string[] files = Directory.GetFiles(folder, Path.GetFileName(full) + ".*");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                if (Path.GetFileNameWithoutExtension(file) == Path.GetFileName(full))
                {
                    return file;
                }
            }
            return null;
        }

        /// <summary>The Resources paths (no extension) of the data file at path and of every file under the folder path.</summary>
        private static List<string> TextPathsUnder(string path)
        {
            List<string> paths = new List<string>();
            if (path.Length > 0 && FindFile(path) != null)
            {
                paths.Add(path);
            }
            string folder = Path.Combine(Root, path);
            if (Directory.Exists(folder))
            {
                string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    string relative = Path.GetRelativePath(Root, file).Replace(Path.DirectorySeparatorChar, '/');
                    string assetPath = relative.Substring(0, relative.Length - Path.GetExtension(relative).Length);
                    if (!paths.Contains(assetPath))
                    {
                        paths.Add(assetPath);
                    }
                }
            }
            return paths;
        }

        private static Object BlankAsset(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            Object asset;
            if (!_assets.TryGetValue(key, out asset))
            {
                asset = (Object)Activator.CreateInstance(type);
                asset.name = LastSegment(path);
                _assets[key] = asset;
            }
            return asset;
        }
    }
}
