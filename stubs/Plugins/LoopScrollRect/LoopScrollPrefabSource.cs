// Stand-in for LoopScrollRect's LoopScrollPrefabSource (LoopScrollRect plug-in replaced by a small working copy).
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>Gives the row objects: copies of the prefab at Resources path prefabName, reused once returned.</summary>
    [Serializable]
    public class LoopScrollPrefabSource
    {
        public string prefabName;

        private readonly Stack<GameObject> _pool = new Stack<GameObject>();
        private GameObject _prefab;

        public virtual GameObject GetObject()
        {
            while (_pool.Count > 0)
            {
                GameObject pooled = _pool.Pop();
                if (pooled != null)
                {
                    pooled.SetActive(true);
                    return pooled;
                }
            }
            if (_prefab == null)
            {
                _prefab = Resources.Load<GameObject>(prefabName);
            }
            return Object.Instantiate(_prefab);
        }

        public virtual void ReturnObject(Transform go)
        {
            go.gameObject.SetActive(false);
            go.SetParent(null, false);
            _pool.Push(go.gameObject);
        }
    }
}
