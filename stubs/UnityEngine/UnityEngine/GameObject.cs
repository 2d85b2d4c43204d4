// Stand-in for Unity's GameObject (engine replaced by a plain .NET stand-in).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private Transform _transform;
        private bool _activeSelf = true;
        private string _tag = "Untagged";
        private int _layer;
        private bool _isAsset;

        internal int SceneHandle;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, null)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false, components)
        {
        }

        internal GameObject(string name, bool asAsset, Type[] components)
        {
            base.SetName(name);
            bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
            Transform t = rect ? new RectTransform() : new Transform();
            t.Attach(this);
            _components.Add(t);
            _transform = t;
            _isAsset = asAsset;
            if (!asAsset)
            {
                SceneHandle = SceneManagement.SceneManager.TargetSceneHandle;
                Player.RegisterObject(this);
            }
            if (components != null)
            {
                foreach (Type type in components)
                {
                    if (!typeof(Transform).IsAssignableFrom(type))
                    {
                        AddComponent(type);
                    }
                }
            }
        }

        // Stand-in only: makes a prefab root that lives outside every scene (no messages, not found by Find).
        public static GameObject CreateAsset(string name)
        {
            return new GameObject(name, true, null);
        }

        internal bool IsAsset
        {
            get { return _isAsset; }
        }

        internal List<Component> ComponentList
        {
            get { return _components; }
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public SceneManagement.Scene scene
        {
            get { return new SceneManagement.Scene(SceneHandle); }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (_isAsset || IsDestroyed || !_activeSelf)
                {
                    return false;
                }
                Transform parent = _transform.parent;
                return ReferenceEquals(parent, null) || parent.gameObject.activeInHierarchy;
            }
        }

        public string tag
        {
            get { return _tag; }
            // Any string is stored here. Unity throws a UnityException when the tag is not defined
            // in the project's tag list.
            set { _tag = value; }
        }

        public int layer
        {
            get { return _layer; }
            // Any int is kept here. Unity accepts only layers 0 to 31 and logs an error for any
            // other value.
            set { _layer = value; }
        }

        public bool CompareTag(string tag)
        {
            return _tag == tag;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            bool before = activeInHierarchy;
            _activeSelf = value;
            bool after = activeInHierarchy;
            if (before != after)
            {
                Player.HierarchyActiveChanged(this, after);
            }
        }

        internal void SetAssetRecursive(bool asset)
        {
            _isAsset = asset;
            if (asset)
            {
                Player.UnregisterObject(this);
            }
            foreach (Transform child in _transform.Children)
            {
                child.gameObject.SetAssetRecursive(asset);
            }
        }

        internal void CopyFlagsFrom(GameObject source)
        {
            _activeSelf = source._activeSelf;
            _tag = source._tag;
            _layer = source._layer;
        }

        // Turns an object built outside the world (a clone under construction) into a scene object.
        internal void MakeLiveRecursive(int sceneHandle)
        {
            _isAsset = false;
            SceneHandle = sceneHandle;
            Player.RegisterObject(this);
            foreach (Transform child in _transform.Children)
            {
                child.gameObject.MakeLiveRecursive(sceneHandle);
            }
        }

        internal void SetSceneRecursive(int handle)
        {
            SceneHandle = handle;
            foreach (Transform child in _transform.Children)
            {
                child.gameObject.SetSceneRecursive(handle);
            }
        }

        internal void ReplaceTransform(Transform replacement)
        {
            Transform old = _transform;
            replacement.Attach(this);
            replacement.TakeOver(old);
            _components[_components.IndexOf(old)] = replacement;
            _transform = replacement;
            old.MarkDestroyed();
        }

        internal void RemoveComponent(Component c)
        {
            _components.Remove(c);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(_transform is RectTransform))
                {
                    ReplaceTransform(new RectTransform());
                    return _transform;
                }
                return null;
            }
            foreach (object attribute in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent require = (RequireComponent)attribute;
                foreach (Type required in new Type[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (required != null && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            if (NeedsRectTransform(componentType) && !(_transform is RectTransform))
            {
                ReplaceTransform(new RectTransform());
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.Attach(this);
            _components.Add(c);
            if (activeInHierarchy)
            {
                Player.ActivateComponent(c);
            }
            return c;
        }

        private static bool NeedsRectTransform(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.FullName == "UnityEngine.EventSystems.UIBehaviour" || t.FullName == "UnityEngine.Canvas")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// In this stub, a T that is neither a Component nor an interface finds no match and gives
        /// default(T). Unity throws an ArgumentException for such a type.
        /// </summary>
        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (c is T)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            GetComponents(result);
            return result.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in _components)
            {
                if (c is T)
                {
                    results.Add((T)(object)c);
                }
            }
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> result = new List<Component>();
            foreach (Component c in _components)
            {
                if (type.IsInstanceOfType(c))
                {
                    result.Add(c);
                }
            }
            return result.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component c = GetComponentInChildren(typeof(T), includeInactive);
            return c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return null;
            }
            Component own = GetComponent(type);
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in _transform.Children)
            {
                Component found = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            GetComponentsInChildren(includeInactive, result);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(includeInactive, results);
        }

        private void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in _components)
            {
                if (c is T)
                {
                    results.Add((T)(object)c);
                }
            }
            foreach (Transform child in _transform.Children)
            {
                child.gameObject.CollectInChildren(includeInactive, results);
            }
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> result = new List<Component>();
            CollectInChildren(includeInactive, result);
            result.RemoveAll(c => !type.IsInstanceOfType(c));
            return result.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            Component c = GetComponentInParent(typeof(T), includeInactive);
            return c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponentInParent(Type type)
        {
            return GetComponentInParent(type, false);
        }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = _transform; !ReferenceEquals(t, null); t = t.parent)
            {
                GameObject go = t.gameObject;
                if (includeInactive || go.activeInHierarchy)
                {
                    Component c = go.GetComponent(type);
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        public static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            bool rootOnly = name.StartsWith("/", StringComparison.Ordinal);
            string path = rootOnly ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? null : path.Substring(slash + 1);
            foreach (GameObject go in Player.AllObjects())
            {
                if (go.name != first || !go.activeInHierarchy)
                {
                    continue;
                }
                if (rootOnly && !ReferenceEquals(go.transform.parent, null))
                {
                    continue;
                }
                if (rest == null)
                {
                    return go;
                }
                // As in Unity, the path below the first (active) object is walked as Transform.Find
                // walks it, whether or not the objects on it are active.
                Transform found = go.transform.Find(rest);
                if (found != null)
                {
                    return found.gameObject;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        /// <summary>
        /// In this stub, a tag that is not defined finds no object and gives null. Unity throws a
        /// UnityException for a tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Player.AllObjects())
            {
                if (go._tag == tag && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        /// <summary>
        /// In this stub, a tag that is not defined gives an empty array. Unity throws a
        /// UnityException for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject go in Player.AllObjects())
            {
                if (go._tag == tag && go.activeInHierarchy)
                {
                    result.Add(go);
                }
            }
            return result.ToArray();
        }
    }
}
