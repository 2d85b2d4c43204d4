// Stand-in for Unity's SceneManager; scenes are named by the host with Register (stand-in only).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal sealed class SceneRecord
        {
            public int Handle;
            public string Name;
            public bool IsLoaded;
        }

        private sealed class PendingLoad
        {
            public string Name;
            public LoadSceneMode Mode;
            public AsyncOperation Operation;
        }

        private const int DontDestroyOnLoadHandle = -1;

        private static readonly Dictionary<string, Action<GameObject>> _registered = new Dictionary<string, Action<GameObject>>();
        private static readonly List<string> _buildOrder = new List<string>();
        private static readonly List<SceneRecord> _loaded = new List<SceneRecord>();
        private static readonly List<PendingLoad> _pending = new List<PendingLoad>();
        private static SceneRecord _dontDestroyOnLoad;
        private static SceneRecord _active;
        private static int _nextHandle = 1;
        private static int _buildTarget;

        // Stand-in only: a scene that loads as one root object named after the scene carrying these components.
        public static void Register(string sceneName, params Type[] rootComponents)
        {
            Register(sceneName, root =>
            {
                foreach (Type type in rootComponents)
                {
                    root.AddComponent(type);
                }
            });
        }

        // Stand-in only: a scene whose root object (named after the scene, still inactive) is built by the host.
        public static void Register(string sceneName, Action<GameObject> build)
        {
            if (!_registered.ContainsKey(sceneName))
            {
                _buildOrder.Add(sceneName);
            }
            _registered[sceneName] = build;
        }

        public static int sceneCount
        {
            get { return _loaded.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(ActiveRecord().Handle);
        }

        public static bool SetActiveScene(Scene scene)
        {
            SceneRecord record = GetRecord(scene.handle);
            if (record == null || !record.IsLoaded || record == _dontDestroyOnLoad)
            {
                return false;
            }
            _active = record;
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(_loaded[index].Handle);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneRecord record in _loaded)
            {
                if (record.Name == name)
                {
                    return new Scene(record.Handle);
                }
            }
            return new Scene(0);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            PendingLoad load = new PendingLoad();
            load.Name = sceneName;
            load.Mode = mode;
            _pending.Add(load);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            // Build indexes here follow the order in which names were first registered. An index
            // outside that order throws here, where Unity logs an error and loads nothing.
            LoadScene(_buildOrder[sceneBuildIndex], LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            LoadScene(_buildOrder[sceneBuildIndex], mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            PendingLoad load = new PendingLoad();
            load.Name = sceneName;
            load.Mode = mode;
            load.Operation = new AsyncOperation();
            _pending.Add(load);
            return load.Operation;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return LoadSceneAsync(_buildOrder[sceneBuildIndex], mode);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            return UnloadSceneAsync(GetSceneByName(_buildOrder[sceneBuildIndex]));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneRecord record = GetRecord(scene.handle);
            if (record == null || record == _dontDestroyOnLoad || !_loaded.Contains(record))
            {
                Debug.LogWarning("Scene to unload is invalid");
                return null;
            }
            // The unload happens at once here, and the operation is already complete when it is
            // returned. In Unity it completes over later frames and unloading the last loaded
            // scene is refused. Here that unload goes through, and the next GetActiveScene makes a
            // new Main scene.
            AsyncOperation operation = new AsyncOperation();
            Unload(record);
            operation.Complete();
            return operation;
        }

        // ---- used by the rest of the stand-in ----

        internal static SceneRecord GetRecord(int handle)
        {
            if (handle == 0)
            {
                return null;
            }
            if (_dontDestroyOnLoad != null && handle == _dontDestroyOnLoad.Handle)
            {
                return _dontDestroyOnLoad;
            }
            foreach (SceneRecord record in _loaded)
            {
                if (record.Handle == handle)
                {
                    return record;
                }
            }
            return null;
        }

        // The scene that a new GameObject goes to: the scene being built, else the active scene.
        internal static int TargetSceneHandle
        {
            get { return _buildTarget != 0 ? _buildTarget : ActiveRecord().Handle; }
        }

        private static SceneRecord ActiveRecord()
        {
            if (_active == null)
            {
                // The player always has a scene: objects made before any load go to this first one.
                _active = NewRecord("Main");
            }
            return _active;
        }

        private static SceneRecord NewRecord(string name)
        {
            SceneRecord record = new SceneRecord();
            record.Handle = _nextHandle++;
            record.Name = name;
            record.IsLoaded = true;
            _loaded.Add(record);
            return record;
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            if (root.IsAsset)
            {
                return;
            }
            if (_dontDestroyOnLoad == null)
            {
                _dontDestroyOnLoad = new SceneRecord();
                _dontDestroyOnLoad.Handle = DontDestroyOnLoadHandle;
                _dontDestroyOnLoad.Name = "DontDestroyOnLoad";
                _dontDestroyOnLoad.IsLoaded = true;
            }
            root.SetSceneRecursive(_dontDestroyOnLoad.Handle);
        }

        // Called at the start of each frame: plain loads happen now; async loads report 0.9, then activate
        // once allowSceneActivation is set.
        internal static void ProcessPending()
        {
            // Each pending load moves on by itself here. A load held back by allowSceneActivation
            // does not hold back the loads queued after it, as it does in Unity.
            foreach (PendingLoad load in _pending.ToArray())
            {
                if (load.Operation == null)
                {
                    _pending.Remove(load);
                    Load(load.Name, load.Mode);
                    continue;
                }
                // Progress jumps straight to 0.9 in one frame here; in Unity it rises over the
                // frames the load takes.
                if (load.Operation.progress < 0.9f)
                {
                    load.Operation.SetProgress(0.9f);
                    continue;
                }
                if (load.Operation.allowSceneActivation)
                {
                    _pending.Remove(load);
                    Load(load.Name, load.Mode);
                    load.Operation.Complete();
                }
            }
        }

        private static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneRecord old in _loaded.ToArray())
                {
                    Unload(old);
                }
                Time.LevelLoadTime = Time.time;
            }
            SceneRecord record = NewRecord(name);
            if (mode == LoadSceneMode.Single)
            {
                _active = record;
            }
            Action<GameObject> build;
            // A name that was not registered still loads here, as an empty scene, after Single
            // mode has already unloaded the other scenes. Unity refuses a scene that is missing
            // from the build settings, logs an error and keeps the loaded scenes.
            if (!_registered.TryGetValue(name, out build))
            {
                Debug.LogWarning("Scene '" + name + "' is not registered with the stand-in; it loads empty.");
                return;
            }
            int previousTarget = _buildTarget;
            _buildTarget = record.Handle;
            GameObject root;
            try
            {
                root = new GameObject(name);
                root.SetActive(false);
                build(root);
                foreach (Component c in root.GetComponentsInChildren<Component>(true))
                {
                    Placeholders.Fill(c);
                }
            }
            finally
            {
                _buildTarget = previousTarget;
            }
            root.SetActive(true);
        }

        private static void Unload(SceneRecord record)
        {
            foreach (GameObject root in new Scene(record.Handle).GetRootGameObjects())
            {
                Player.DestroyNow(root);
            }
            record.IsLoaded = false;
            _loaded.Remove(record);
            if (_active == record)
            {
                _active = _loaded.Count > 0 ? _loaded[0] : null;
            }
        }

        internal static void Reset()
        {
            _registered.Clear();
            _buildOrder.Clear();
            _loaded.Clear();
            _pending.Clear();
            _dontDestroyOnLoad = null;
            _active = null;
            _buildTarget = 0;
        }
    }
}
