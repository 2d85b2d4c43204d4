/*
 * Gives shared access to one instance of a plain class T, created with Activator.CreateInstance
 * the first time Instance is read.
 */
namespace JallaRio.AssetFrameWork
{
	using System;
    public class Singleton<T> where T : class, new()
    {
        public static T Instance
        {
            get
            {
                if (Singleton<T>.m_instance == null)
                {
                    lock (Singleton<T>.m_lock)
                    {
                        // Checked again inside the lock so that two threads arriving together
                        // still create only one instance.
                        if (Singleton<T>.m_instance == null)
                        {
                            Singleton<T>.m_instance = Activator.CreateInstance<T>();
                        }
                    }
                }
                return Singleton<T>.m_instance;
            }
        }

        private static readonly object m_lock = new object();
        private static T m_instance;
    }
}
