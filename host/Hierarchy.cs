using System;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Builds the named objects of a scene or prefab, as the editor holds them.
    /// </summary>
    public static class Hierarchy
    {
        /// <summary>
        /// The object at the path below root ("a/b/c"), made where missing, carrying the given
        /// components. Under a RectTransform (UI) parent the new objects get a RectTransform too;
        /// under a prefab root they are prefab objects.
        /// </summary>
        public static GameObject Child(GameObject root, string path, params Type[] components)
        {
            Transform t = root.transform;
            foreach (string part in path.Split('/'))
            {
                Transform next = t.Find(part);
                if (next == null)
                {
                    GameObject go = IsAsset(root) ? GameObject.CreateAsset(part) : new GameObject(part);
                    if (t is RectTransform)
                    {
                        go.AddComponent(typeof(RectTransform));
                    }
                    go.transform.SetParent(t, false);
                    next = go.transform;
                }
                t = next;
            }
            foreach (Type type in components)
            {
                if (t.gameObject.GetComponent(type) == null)
                {
                    t.gameObject.AddComponent(type);
                }
            }
            return t.gameObject;
        }

        /// <summary>
        /// The T component on the object at the path below root, made as Child makes it.
        /// </summary>
        public static T Child<T>(GameObject root, string path, params Type[] components) where T : Component
        {
            GameObject go = Child(root, path, components);
            T c = go.GetComponent<T>();
            return c != null ? c : go.AddComponent<T>();
        }

        /// <summary>
        /// Every path of the table under root with its components.
        /// </summary>
        public static void Children(GameObject root, params object[] table)
        {
            for (int i = 0; i < table.Length; i++)
            {
                string path = (string)table[i];
                int start = i + 1;
                while (i + 1 < table.Length && table[i + 1] is Type)
                {
                    i++;
                }
                var types = new Type[i + 1 - start];
                Array.Copy(table, start, types, 0, types.Length);
                Child(root, path, types);
            }
        }

        /// <summary>
        /// An Animation holding one clip, as the editor saves an animated object.
        /// </summary>
        public static Animation Animated(GameObject go, string clip)
        {
            Animation animation = go.GetComponent<Animation>() ?? go.AddComponent<Animation>();
            animation.AddClip(new AnimationClip { name = clip }, clip);
            return animation;
        }

        private static bool IsAsset(GameObject go)
        {
            return !go.transform.root.gameObject.scene.IsValid();
        }
    }
}
