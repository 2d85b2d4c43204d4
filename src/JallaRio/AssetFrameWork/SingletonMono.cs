/*
 * Gives a MonoBehaviour T a lazily created instance. When none exists, Instance builds a new
 * GameObject named after the type, adds T to it and marks it DontDestroyOnLoad so it survives
 * scene loads.
 */
namespace JallaRio.AssetFrameWork
{
    using UnityEngine;

    public class SingletonMono<T> :MonoBehaviour where T : MonoBehaviour
    {
        public static T Instance
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed component as null, so
                // reading Instance after destruction builds a fresh host.
                if (SingletonMono<T>.m_instance == null)
                {
                    lock (SingletonMono<T>.m_lock)
                    {
                        GameObject hostObject = new GameObject();
                        SingletonMono<T>.m_instance = hostObject.AddComponent<T>();
							DontDestroyOnLoad (hostObject);
                        hostObject.name = "Singleton_" + SingletonMono<T>.m_instance.GetType().Name;
                    }
                }
                return SingletonMono<T>.m_instance;
            }
        }

        private static readonly object m_lock = new object();
        private static T m_instance;
    }
}
