// Stand-in for Unity's Input (engine replaced by a plain .NET stand-in): state set by the host or a test.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private const int MouseButtonCount = 3;

        private static readonly object _lock = new object();
        private static readonly bool[] _mouseHeld = new bool[MouseButtonCount];
        private static readonly bool[] _mouseDown = new bool[MouseButtonCount];
        private static readonly bool[] _mouseUp = new bool[MouseButtonCount];
        private static readonly HashSet<KeyCode> _keysHeld = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _keysUp = new HashSet<KeyCode>();
        private static Vector3 _mousePosition;
        private static Touch[] _touches = new Touch[0];

        public static bool multiTouchEnabled { get; set; } = true;

        public static Vector3 mousePosition
        {
            get
            {
                lock (_lock)
                {
                    return _mousePosition;
                }
            }
        }

        public static int touchCount
        {
            get
            {
                lock (_lock)
                {
                    return _touches.Length;
                }
            }
        }

        public static Touch[] touches
        {
            get
            {
                lock (_lock)
                {
                    return (Touch[])_touches.Clone();
                }
            }
        }

        public static Touch GetTouch(int index)
        {
            lock (_lock)
            {
                return _touches[index];
            }
        }

        public static bool GetMouseButton(int button)
        {
            lock (_lock)
            {
                return _mouseHeld[button];
            }
        }

        public static bool GetMouseButtonDown(int button)
        {
            lock (_lock)
            {
                return _mouseDown[button];
            }
        }

        public static bool GetMouseButtonUp(int button)
        {
            lock (_lock)
            {
                return _mouseUp[button];
            }
        }

        public static bool GetKey(KeyCode key)
        {
            lock (_lock)
            {
                return _keysHeld.Contains(key);
            }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            lock (_lock)
            {
                return _keysDown.Contains(key);
            }
        }

        public static bool GetKeyUp(KeyCode key)
        {
            lock (_lock)
            {
                return _keysUp.Contains(key);
            }
        }

        /// <summary>Stand-in only: moves the mouse and sets button 0; a change is a Down or Up edge for this frame.</summary>
        public static void SetMouse(Vector3 position, bool buttonDown)
        {
            lock (_lock)
            {
                _mousePosition = position;
            }
            SetMouseButton(0, buttonDown);
        }

        /// <summary>Stand-in only: sets one mouse button; a change is a Down or Up edge for this frame.</summary>
        public static void SetMouseButton(int button, bool down)
        {
            lock (_lock)
            {
                if (_mouseHeld[button] == down)
                {
                    return;
                }
                _mouseHeld[button] = down;
                if (down)
                {
                    _mouseDown[button] = true;
                }
                else
                {
                    _mouseUp[button] = true;
                }
            }
        }

        /// <summary>Stand-in only: sets a key; a change is a Down or Up edge for this frame.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            lock (_lock)
            {
                if (down)
                {
                    if (_keysHeld.Add(key))
                    {
                        _keysDown.Add(key);
                    }
                }
                else if (_keysHeld.Remove(key))
                {
                    _keysUp.Add(key);
                }
            }
        }

        /// <summary>Stand-in only: the touches the screen holds now (none clears them).</summary>
        public static void SetTouches(params Touch[] touches)
        {
            lock (_lock)
            {
                _touches = touches == null ? new Touch[0] : (Touch[])touches.Clone();
            }
        }

        /// <summary>Stand-in only: called by UnityEngine.Player at the end of each frame; the Down/Up edges end there.</summary>
        public static void EndFrame()
        {
            lock (_lock)
            {
                for (int i = 0; i < MouseButtonCount; i++)
                {
                    _mouseDown[i] = false;
                    _mouseUp[i] = false;
                }
                _keysDown.Clear();
                _keysUp.Clear();
            }
        }

        /// <summary>Stand-in only: releases every button, key and touch (for tests).</summary>
        public static void Reset()
        {
            lock (_lock)
            {
                for (int i = 0; i < MouseButtonCount; i++)
                {
                    _mouseHeld[i] = false;
                    _mouseDown[i] = false;
                    _mouseUp[i] = false;
                }
                _keysHeld.Clear();
                _keysDown.Clear();
                _keysUp.Clear();
                _mousePosition = Vector3.zero;
                _touches = new Touch[0];
            }
        }
    }
}
