// Stand-in for Unity's Scene handle (engine replaced by a plain .NET stand-in).
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// This stub has only these members of Unity's Scene: path, buildIndex, rootCount and isDirty
    /// do not exist here.
    /// </summary>
    public struct Scene
    {
        private readonly int _handle;

        internal Scene(int handle)
        {
            _handle = handle;
        }

        internal int handle
        {
            get { return _handle; }
        }

        public string name
        {
            get
            {
                SceneManager.SceneRecord record = SceneManager.GetRecord(_handle);
                return record == null ? null : record.Name;
            }
        }

        public bool isLoaded
        {
            get
            {
                SceneManager.SceneRecord record = SceneManager.GetRecord(_handle);
                return record != null && record.IsLoaded;
            }
        }

        public bool IsValid()
        {
            return SceneManager.GetRecord(_handle) != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            GetRootGameObjects(roots);
            return roots.ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            // An invalid scene gives an empty list here, where Unity throws an ArgumentException.
            if (!IsValid())
            {
                return;
            }
            foreach (GameObject go in Player.AllObjects())
            {
                if (go.SceneHandle == _handle && ReferenceEquals(go.transform.parent, null) && !go.IsDestroyed)
                {
                    rootGameObjects.Add(go);
                }
            }
        }

        public static bool operator ==(Scene lhs, Scene rhs)
        {
            return lhs._handle == rhs._handle;
        }

        public static bool operator !=(Scene lhs, Scene rhs)
        {
            return lhs._handle != rhs._handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene && ((Scene)other)._handle == _handle;
        }

        public override int GetHashCode()
        {
            return _handle;
        }
    }
}
