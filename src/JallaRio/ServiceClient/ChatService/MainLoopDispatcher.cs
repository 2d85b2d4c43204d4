using System;
using System.Collections.Generic;
using UnityEngine;

namespace JallaRio.ServiceClient.ChatService
{
    /// <summary>
    /// Runs callbacks posted from worker threads in the Update of a persistent object, so the
    /// network callbacks reach the game on the engine's main loop.
    /// </summary>
    public class MainLoopDispatcher : MonoBehaviour
    {
        private static readonly object _lock = new object();
        private static readonly Queue<Action> _pending = new Queue<Action>();
        private static MainLoopDispatcher _instance;

        /// <summary>
        /// Creates the object ("[MainLoopDispatcher]", kept across scene loads) unless it is
        /// there. Call it from the main thread.
        /// </summary>
        public static void EnsureCreated()
        {
            if (_instance != null)
            {
                return;
            }
            var go = new GameObject("[MainLoopDispatcher]");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<MainLoopDispatcher>();
        }

        /// <summary>
        /// Queues the callback for the next Update; safe from any thread.
        /// </summary>
        public static void Post(Action callback)
        {
            lock (_lock)
            {
                _pending.Enqueue(callback);
            }
        }

        private void Update()
        {
            while (true)
            {
                Action callback;
                lock (_lock)
                {
                    if (_pending.Count == 0)
                    {
                        return;
                    }
                    callback = _pending.Dequeue();
                }
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
