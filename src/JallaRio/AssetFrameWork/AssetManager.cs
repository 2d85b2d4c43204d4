using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Debugger = UUNI.Utilities.Debugger;
using PackageManager = UUNI.Utilities.PackageManager;

namespace JallaRio.AssetFrameWork
{
    /// <summary>
    /// Loads asset bundles by name from the files AssetsDownloader keeps in the cache. A bundle
    /// "name" is the file "AssetBundles/&lt;platform&gt;/&lt;name in lower case&gt;" of the server file list,
    /// stored as that name plus "___&lt;md5&gt;" under Config.CacheDirectory. A loaded bundle is shared:
    /// loading it again adds a reference to the same MyAssetBundle.
    /// </summary>
    public class AssetManager : Singleton<AssetManager>
    {
        private static readonly Regex CachedNameRegex = new Regex(@"(.+)___([0-9a-z]{32})$");

        /// <summary>
        /// The manifest: cached bundle files by their file-list name.
        /// </summary>
        private readonly Dictionary<string, string> _cachedFiles = new Dictionary<string, string>();
        private bool _manifestLoaded;

        public MyAssetBundle LoadAssetBundle(string bundleName)
        {
            MyAssetBundle bundle = AssetCache.GetBundle(bundleName);
            if (bundle != null)
            {
                bundle.Retain();
                return bundle;
            }
            string filePath = CachedFile(BundleFileName(bundleName));
            if (filePath == null)
            {
                Debugger.Warn("Asset bundle {0} ({1}) is not in the cache; its assets come from Resources.",
                    bundleName, BundleFileName(bundleName));
            }
            bundle = new MyAssetBundle(new AssetBundle(bundleName, filePath), bundleName);
            AssetCache.AddBundle(bundle);
            return bundle;
        }

        /// <summary>
        /// Loads the bundle on a later frame and hands it to the callback.
        /// </summary>
        public void LoadAssetBundleAsyn(string bundleName, Action<MyAssetBundle> callback)
        {
            AssetsDownloader.Instance.StartCoroutine(LoadAssetBundleLater(bundleName, callback));
        }

        /// <summary>
        /// Reads again which bundle files the cache holds, after downloads added or removed some.
        /// </summary>
        public void LoadManifest()
        {
            _cachedFiles.Clear();
            _manifestLoaded = true;
            var root = new DirectoryInfo(Config.CacheDirectory);
            if (!root.Exists)
            {
                return;
            }
            foreach (FileInfo file in root.GetFiles("*", SearchOption.AllDirectories))
            {
                string relative = Path.GetRelativePath(root.FullName, file.FullName).Replace("\\", "/");
                Match match = CachedNameRegex.Match(relative);
                _cachedFiles[match.Success ? match.Groups[1].Value : relative] = file.FullName;
            }
        }

        private IEnumerator LoadAssetBundleLater(string bundleName, Action<MyAssetBundle> callback)
        {
            yield return null;
            MyAssetBundle bundle = LoadAssetBundle(bundleName);
            if (callback != null)
            {
                callback(bundle);
            }
        }

        private static string BundleFileName(string bundleName)
        {
            return string.Format("AssetBundles/{0}/{1}", PackageManager.GetPlatform(), bundleName.ToLowerInvariant());
        }

        /// <summary>
        /// The cached file from the manifest, or one AssetsDownloader fetched since it was read;
        /// null when the cache does not hold it.
        /// </summary>
        private string CachedFile(string fileName)
        {
            if (!_manifestLoaded)
            {
                LoadManifest();
            }
            string path;
            if (_cachedFiles.TryGetValue(fileName, out path) && File.Exists(path))
            {
                return path;
            }
            string md5 = AssetsDownloader.Instance.GetChcheMd5(fileName);
            if (!string.IsNullOrEmpty(md5))
            {
                path = Path.Combine(Config.CacheDirectory, string.Format("{0}___{1}", fileName, md5));
                if (File.Exists(path))
                {
                    return path;
                }
            }
            return null;
        }
    }
}
