using UnityEngine;

namespace Assets.Farm.Scripts.Helper
{
    public static class TransformExtensions
    {
        /// <summary>
        /// The T component on the child at the given path (as Transform.Find takes it), or null
        /// when there is no such child or it has no T.
        /// </summary>
        public static T FindChild<T>(this Transform transform, string path) where T : Component
        {
            Transform child = transform.Find(path);
            return child == null ? null : child.GetComponent<T>();
        }

        /// <summary>
        /// Deactivates every direct child.
        /// </summary>
        public static void HideAllChildren(this Transform transform)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Moves this object and every object below it that is on oldLayer to newLayer; objects
        /// on other layers keep theirs.
        /// </summary>
        public static void SetLayersRecursively(this Transform transform, int newLayer, int oldLayer)
        {
            if (transform.gameObject.layer == oldLayer)
            {
                transform.gameObject.layer = newLayer;
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).SetLayersRecursively(newLayer, oldLayer);
            }
        }
    }
}
