using System.Collections.Generic;

namespace JallaRio.AssetFrameWork
{
    /// <summary>
    /// The asset bundles loaded now, by bundle name; a bundle leaves when its last user releases
    /// it (MyAssetBundle.Release).
    /// </summary>
    public static class AssetCache
    {
        private static readonly Dictionary<string, MyAssetBundle> Bundles = new Dictionary<string, MyAssetBundle>();

        internal static MyAssetBundle GetBundle(string bundleName)
        {
            MyAssetBundle bundle;
            Bundles.TryGetValue(bundleName, out bundle);
            return bundle;
        }

        internal static void AddBundle(MyAssetBundle bundle)
        {
            Bundles[bundle.assetBundleName] = bundle;
        }

        public static void FreeBundle(string bundleName)
        {
            Bundles.Remove(bundleName);
        }
    }
}
