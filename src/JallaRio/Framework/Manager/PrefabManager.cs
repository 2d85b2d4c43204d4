/*
 * Loads Unity assets from Resources or from asset bundles, depending on the current game's
 * resource-file mode, and instantiates GameObjects under an optional parent. Prefabs loaded from
 * bundles in AbInstantiate and from Resources in Instantiate share one static cache keyed by
 * string. A later request with the same key clones the cached object without loading again.
 * LoadAll never caches and returns the loaded assets directly.
 */
using System.Collections.Generic;
using JallaRio.AssetFrameWork;
using UnityEngine;

namespace JallaRio.Framework.Manager
{
    public class PrefabManager
    {
        /// <summary>
        /// Keys are path plus assetName for bundle prefabs, or "___Local___" plus the path for
        /// Resources prefabs. Entries are never removed.
        /// </summary>
        private static readonly Dictionary<string, Object> CachedPrefab =new Dictionary<string, Object>();

        public static T AbInstantiate<T>(string path, string assetName, string resourcesPath, Transform parent=null, bool worldPositionStays = false) where T : Object
        {
            // A null Game.Current also takes the Resources route, so path and assetName are
            // ignored there.
            if (Game.Current == null || Game.Current.ResourcesFile == Game.ResourcesFiles.Primary)
            {
                var go = Resources.Load<T>(resourcesPath);
                // Types other than GameObject return the loaded asset itself, not a clone, and a
                // missing asset returns null instead of throwing.
                if (typeof(T) == typeof(GameObject))
                {
                    if (go == null) throw new System.Exception(string.Format("Resources at {0} is not found.", resourcesPath));

                    if (parent != null)
                    {
                        return Object.Instantiate(go, parent, worldPositionStays);
                    }
                    return Object.Instantiate(go);
                }
                return go;
            }
                
            // The cache is checked before the argument check, so for example path "ui/" and
            // assetName "Button" hit the key "ui/Button" once loaded.
            if (CachedPrefab.ContainsKey(path + assetName))
            {
                if (parent != null) return Object.Instantiate(CachedPrefab[path + assetName], parent, worldPositionStays) as T;

                return Object.Instantiate(CachedPrefab[path + assetName]) as T;
            }

            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(assetName))
                throw new System.Exception(
                    string.Format("AssetBundleName {0} - {1} is Null", path ?? string.Empty, assetName ?? string.Empty));

            var tbundle = AssetManager.Instance.LoadAssetBundle(path);

            if (typeof(T) == typeof(GameObject))
            {
                var go = tbundle.assetBundle.LoadAsset(assetName);
                if (go == null) throw new System.Exception(string.Format("AssetBundle at {0} - {1} is not found.", path, assetName));
                // Only GameObject loads are stored; other types go back to the bundle on every
                // call.
                CachedPrefab[path + assetName] = (Object)go;
                if (parent != null)
                {
                    return Object.Instantiate(go, parent, worldPositionStays) as T;    
                }
                return Object.Instantiate(go) as T;
            }
            return tbundle.assetBundle.LoadAsset<T>(assetName);
            
        }

        public static T Instantiate<T>(string path, Transform parent=null, bool worldPositionStays = false) where T : Object
        {
            // The prefix keeps Resources entries apart from keys built from bundle names.
            var key = string.Format("___Local___{0}", path);
            if (CachedPrefab.ContainsKey(key))
            {
                if (parent != null) return Object.Instantiate(CachedPrefab[key], parent, worldPositionStays) as T;

                return Object.Instantiate(CachedPrefab[key]) as T;
            }

            var go = Resources.Load<T>(path);
            if (go == null) throw new System.Exception(string.Format("Prefab at {0} is not found.", path));
            CachedPrefab[key] = go;
            if (parent != null)
            {
                return Object.Instantiate(go, parent, worldPositionStays);    
            }
            return Object.Instantiate(go);
        }

        public static T[] LoadAll<T>(string path, string resourcesPath) where T : Object
        {
            // Game.Current must be set here, since it is read without a null check.
            if (Game.Current.ResourcesFile == Game.ResourcesFiles.Primary)
            {
                var list = Resources.LoadAll<T>(resourcesPath);
                return list;
            }
            if (string.IsNullOrEmpty(path))
                throw new System.Exception(
                    string.Format("AssetBundleName {0} is Null", path ?? string.Empty));

            var tbundle = AssetManager.Instance.LoadAssetBundle(path);

            var assets = tbundle.assetBundle.LoadAllAssets<T>();
            if (assets == null) throw new System.Exception(string.Format("AssetBundle at {0} is not found.", path));
            return assets;
        }
}
}
