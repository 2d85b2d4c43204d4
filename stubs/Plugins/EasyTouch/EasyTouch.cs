// Stand-in for EasyTouch's EasyTouch component (HedgehogTeam.EasyTouch plug-in replaced by a small working copy).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
    /// <summary>
    /// Reads the engine's Input each frame (touches, or mouse button 0 as one finger) and raises the
    /// static gesture events. One instance runs; subscribing to an event makes a hidden one
    /// ("EasyTouch", kept across scenes) if none is there.
    /// One finger: TouchStart; DragStart once it moved more than DragTolerance pixels from where it
    /// touched, then Drag on each frame it moves; LongTapStart when held still for the long tap time;
    /// on release SimpleTap (if it neither dragged nor reached the long tap time), then TouchUp.
    /// Two fingers: moving the same way is a two-finger drag (DragStart2Fingers, Drag2Fingers);
    /// otherwise a change of their distance is a Pinch and a change of their angle a Twist.
    /// </summary>
    public class EasyTouch : MonoBehaviour
    {
        // EasyTouch's stationary tolerance: a finger that moved less is still a tap.
        private const float DragTolerance = 15f;

        private static EasyTouch _instance;
        private static float _longTapTime = 1f;

        private static TouchStartHandler _onTouchStart;
        private static TouchUpHandler _onTouchUp;
        private static SimpleTapHandler _onSimpleTap;
        private static LongTapStartHandler _onLongTapStart;
        private static DragStartHandler _onDragStart;
        private static DragHandler _onDrag;
        private static DragStart2FingersHandler _onDragStart2Fingers;
        private static Drag2FingersHandler _onDrag2Fingers;
        private static PinchHandler _onPinch;
        private static TwistHandler _onTwist;

        private readonly List<Finger> _fingers = new List<Finger>();
        private bool _twoFingers;
        private bool _twoFingerDragging;
        private Vector2 _twoStartCenter;
        private Vector2 _twoLastCenter;
        private float _twoLastDistance;
        private float _twoLastAngle;

        public static event TouchStartHandler On_TouchStart
        {
            add { _onTouchStart += value; EnsureInstance(); }
            remove { _onTouchStart -= value; }
        }

        public static event TouchUpHandler On_TouchUp
        {
            add { _onTouchUp += value; EnsureInstance(); }
            remove { _onTouchUp -= value; }
        }

        public static event SimpleTapHandler On_SimpleTap
        {
            add { _onSimpleTap += value; EnsureInstance(); }
            remove { _onSimpleTap -= value; }
        }

        public static event LongTapStartHandler On_LongTapStart
        {
            add { _onLongTapStart += value; EnsureInstance(); }
            remove { _onLongTapStart -= value; }
        }

        public static event DragStartHandler On_DragStart
        {
            add { _onDragStart += value; EnsureInstance(); }
            remove { _onDragStart -= value; }
        }

        public static event DragHandler On_Drag
        {
            add { _onDrag += value; EnsureInstance(); }
            remove { _onDrag -= value; }
        }

        public static event DragStart2FingersHandler On_DragStart2Fingers
        {
            add { _onDragStart2Fingers += value; EnsureInstance(); }
            remove { _onDragStart2Fingers -= value; }
        }

        public static event Drag2FingersHandler On_Drag2Fingers
        {
            add { _onDrag2Fingers += value; EnsureInstance(); }
            remove { _onDrag2Fingers -= value; }
        }

        public static event PinchHandler On_Pinch
        {
            add { _onPinch += value; EnsureInstance(); }
            remove { _onPinch -= value; }
        }

        public static event TwistHandler On_Twist
        {
            add { _onTwist += value; EnsureInstance(); }
            remove { _onTwist -= value; }
        }

        /// <summary>Seconds a still finger must be held before LongTapStart.</summary>
        public static void SetLongTapTime(float time)
        {
            _longTapTime = time;
        }

        private static void EnsureInstance()
        {
            if (_instance == null)
            {
                var go = new GameObject("EasyTouch");
                _instance = go.AddComponent<EasyTouch>();
                DontDestroyOnLoad(go);
            }
        }

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        private void Update()
        {
            if (_instance != this)
            {
                return;
            }
            float now = Time.unscaledTime;
            Dictionary<int, Vector2> points = ReadInput();
            int countBefore = _fingers.Count;

            for (int i = _fingers.Count - 1; i >= 0; i--)
            {
                Finger finger = _fingers[i];
                if (!points.ContainsKey(finger.Id))
                {
                    _fingers.RemoveAt(i);
                    Lift(finger, countBefore, now);
                }
            }
            foreach (Finger finger in _fingers)
            {
                Vector2 position = points[finger.Id];
                finger.Delta = position - finger.Position;
                finger.Position = position;
            }
            foreach (KeyValuePair<int, Vector2> point in points)
            {
                if (_fingers.Exists(f => f.Id == point.Key))
                {
                    continue;
                }
                var finger = new Finger
                {
                    Id = point.Key,
                    StartPosition = point.Value,
                    Position = point.Value,
                    StartTime = now
                };
                _fingers.Add(finger);
                _onTouchStart?.Invoke(OneFingerGesture(finger));
            }

            if (_fingers.Count == 2)
            {
                TwoFingers();
            }
            else
            {
                _twoFingers = false;
                if (_fingers.Count == 1 && !_fingers[0].InTwoFingerGesture)
                {
                    OneFinger(_fingers[0], now);
                }
            }
        }

        /// <summary>
        /// This stub reads only real touches, or mouse button 0 as finger 0, so a mouse can never
        /// make a two-finger gesture here; EasyTouch, unlike this stub, can simulate a second
        /// finger from the mouse while a set key is held, for pinch, twist and two-finger drag.
        /// </summary>
        private static Dictionary<int, Vector2> ReadInput()
        {
            var points = new Dictionary<int, Vector2>();
            if (Input.touchCount > 0)
            {
                foreach (Touch touch in Input.touches)
                {
                    if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
                    {
                        points[touch.fingerId] = touch.position;
                    }
                }
            }
            else if (Input.GetMouseButton(0))
            {
                points[0] = Input.mousePosition;
            }
            return points;
        }

        private void OneFinger(Finger finger, float now)
        {
            if (!finger.Dragging && (finger.Position - finger.StartPosition).magnitude > DragTolerance)
            {
                finger.Dragging = true;
                _onDragStart?.Invoke(OneFingerGesture(finger));
            }
            else if (finger.Dragging && finger.Delta != Vector2.zero)
            {
                _onDrag?.Invoke(OneFingerGesture(finger));
            }
            if (!finger.Dragging && !finger.LongTapStarted && now - finger.StartTime >= _longTapTime)
            {
                finger.LongTapStarted = true;
                _onLongTapStart?.Invoke(OneFingerGesture(finger));
            }
        }

        private void Lift(Finger finger, int countBefore, float now)
        {
            Gesture gesture = OneFingerGesture(finger);
            gesture.touchCount = countBefore;
            gesture.deltaPosition = Vector2.zero;
            bool tap = countBefore == 1 && !finger.InTwoFingerGesture && !finger.Dragging
                && !finger.LongTapStarted && now - finger.StartTime < _longTapTime;
            if (tap)
            {
                _onSimpleTap?.Invoke(gesture);
            }
            _onTouchUp?.Invoke(gesture);
        }

        private void TwoFingers()
        {
            Finger a = _fingers[0];
            Finger b = _fingers[1];
            a.InTwoFingerGesture = true;
            b.InTwoFingerGesture = true;
            Vector2 center = (a.Position + b.Position) / 2f;
            Vector2 between = b.Position - a.Position;
            float distance = between.magnitude;
            float angle = (float)(Math.Atan2(between.y, between.x) * 180.0 / Math.PI);
            if (!_twoFingers)
            {
                _twoFingers = true;
                _twoFingerDragging = false;
                _twoStartCenter = center;
                _twoLastCenter = center;
                _twoLastDistance = distance;
                _twoLastAngle = angle;
                return;
            }

            var gesture = new Gesture
            {
                touchCount = 2,
                startPosition = _twoStartCenter,
                position = center,
                deltaPosition = center - _twoLastCenter,
                twoFingerDistance = distance,
                // Screen y points up, so a clockwise turn lowers the angle.
                twistAngle = WrapAngle(_twoLastAngle - angle)
            };
            bool sameWay = a.Delta != Vector2.zero && b.Delta != Vector2.zero && Vector2.Dot(a.Delta, b.Delta) > 0f;
            if (sameWay)
            {
                if (!_twoFingerDragging && (center - _twoStartCenter).magnitude > DragTolerance)
                {
                    _twoFingerDragging = true;
                    _onDragStart2Fingers?.Invoke(gesture);
                }
                else if (_twoFingerDragging)
                {
                    _onDrag2Fingers?.Invoke(gesture);
                }
            }
            else
            {
                if (distance != _twoLastDistance)
                {
                    _onPinch?.Invoke(gesture);
                }
                if (gesture.twistAngle != 0f)
                {
                    _onTwist?.Invoke(gesture);
                }
            }
            _twoLastCenter = center;
            _twoLastDistance = distance;
            _twoLastAngle = angle;
        }

        private Gesture OneFingerGesture(Finger finger)
        {
            return new Gesture
            {
                touchCount = _fingers.Count,
                startPosition = finger.StartPosition,
                position = finger.Position,
                deltaPosition = finger.Delta
            };
        }

        private static float WrapAngle(float degrees)
        {
            while (degrees > 180f)
            {
                degrees -= 360f;
            }
            while (degrees < -180f)
            {
                degrees += 360f;
            }
            return degrees;
        }

        private sealed class Finger
        {
            public int Id;
            public Vector2 StartPosition;
            public Vector2 Position;
            public Vector2 Delta;
            public float StartTime;
            public bool Dragging;
            public bool LongTapStarted;
            public bool InTwoFingerGesture;
        }
    }
}
