/*
 * Wraps a loaded AssetBundle with a reference count that starts at 1. Retain and Release must be
 * paired, and the Release that brings the count to zero unloads the bundle and removes it from
 * AssetCache.
 */
namespace JallaRio.AssetFrameWork
{
    using UnityEngine;

    public sealed class MyAssetBundle
    {
        public int ReferencedCount
        {
            get
            {
                return this.m_referencedCount;
            }
        }

        internal MyAssetBundle(AssetBundle assetBundle, string name)
        {
            this.assetBundle = assetBundle;
            this.assetBundleName = name;
            this.m_referencedCount = 1;
        }

        internal void Release()
        {
            this.m_referencedCount--;
            if (this.m_referencedCount == 0)
            {
                // Unload(true) also destroys objects already loaded from the bundle, so none of
                // them may still be in use.
                this.assetBundle.Unload(true);
					AssetCache.FreeBundle(this.assetBundleName);
            }
        }

        internal void Retain()
        {
            this.m_referencedCount++;
        }

        public AssetBundle assetBundle;
        public string assetBundleName;
        private int m_referencedCount;
    }
}
