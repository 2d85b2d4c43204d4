// Stand-in only: runs the service stand-ins' callbacks on a later frame of the engine stand-in's player loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Services
{
    /// <summary>
    /// A hidden, scene-independent object whose Update runs the callbacks posted before it, the way
    /// an outside service answers after the call returns.
    /// </summary>
    internal class NextFrame : MonoBehaviour
    {
        private static NextFrame _instance;
        private readonly List<Action> _pending = new List<Action>();

        public static void Post(Action action)
        {
            if (_instance == null)
            {
                var go = new GameObject("[ServiceStandIns]");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<NextFrame>();
            }
            _instance._pending.Add(action);
        }

        private void Update()
        {
            var actions = _pending.ToArray();
            _pending.Clear();
            foreach (var action in actions)
            {
                action();
            }
        }
    }
}
