using UnityEngine;
using Debugger = UUNI.Utilities.Debugger;

namespace JallaRio.AssetFrameWork
{
    /// <summary>
    /// One asset bundle, named as the game names it (e.g. "mapfile", "scenes/PlayScene"), standing
    /// for its downloaded file. The stand-in engine has no bundle format, so an asset "a" of bundle
    /// "b" resolves as Resources "b/a": text from the data files, blank art, prefabs as the host
    /// registered them.
    /// </summary>
    public class AssetBundle
    {
        private readonly string _bundleName;
        private bool _unloaded;

        internal AssetBundle(string bundleName, string filePath)
        {
            _bundleName = bundleName;
            FilePath = filePath;
        }

        /// <summary>
        /// The cached file of the bundle, or null when it is not in the cache.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// The asset of that name: a registered prefab or a data file, else a prefab (a blank one
        /// when nothing is registered).
        /// </summary>
        public Object LoadAsset(string assetName)
        {
            if (!CanLoad(assetName))
            {
                return null;
            }
            Object asset = Resources.Load(AssetPath(assetName));
            return asset != null ? asset : Resources.Load<GameObject>(AssetPath(assetName));
        }

        public T LoadAsset<T>(string assetName) where T : Object
        {
            return CanLoad(assetName) ? Resources.Load<T>(AssetPath(assetName)) : null;
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return CanLoad("*") ? Resources.LoadAll<T>(_bundleName) : new T[0];
        }

        /// <summary>
        /// Later loads from this bundle fail. The assets already loaded are shared with Resources
        /// in the stand-in and stay usable.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            _unloaded = true;
        }

        private string AssetPath(string assetName)
        {
            return _bundleName + "/" + assetName;
        }

        private bool CanLoad(string assetName)
        {
            if (_unloaded)
            {
                Debugger.Error(string.Format("Asset bundle {0} is unloaded; {1} can't be loaded from it.", _bundleName, assetName));
                return false;
            }
            return true;
        }
    }
}
