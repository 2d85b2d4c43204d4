using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UUNI.Utilities;

namespace ProtoCoder.Protodata
{
    /// <summary>
    /// Runs work on worker threads and brings what they report back to the engine's main loop: a
    /// persistent object made by EnsureHelper runs the posted callbacks in its Update. A failure of
    /// the work is reported there through Debugger.Error.
    /// </summary>
    public class UnityThreadHelper : MonoBehaviour
    {
        private static readonly object _lock = new object();
        private static readonly Queue<Action> _pending = new Queue<Action>();
        private static UnityThreadHelper _instance;

        /// <summary>
        /// Creates the helper object ("[UnityThreadHelper]", kept across scene loads) unless it
        /// already exists. Call it from the main thread.
        /// </summary>
        public static void EnsureHelper()
        {
            if (_instance != null)
            {
                return;
            }
            var go = new GameObject("[UnityThreadHelper]");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<UnityThreadHelper>();
        }

        /// <summary>
        /// Starts the work on a new background thread and returns that thread.
        /// </summary>
        public static Thread CreateThread(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Post(() => Debugger.Error(ex));
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Queues the callback for the helper's next Update; safe from any thread.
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
                callback();
            }
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }
    }
}
