// Stand-in for EasyTouch's Gesture (HedgehogTeam.EasyTouch plug-in replaced by a small working copy).
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
    /// <summary>What an EasyTouch event reports, in screen pixels.</summary>
    public class Gesture
    {
        /// <summary>Fingers on the screen.</summary>
        public int touchCount;

        /// <summary>Where the finger (or the middle of two fingers) first touched.</summary>
        public Vector2 startPosition;

        /// <summary>Where the finger (or the middle of two fingers) is now.</summary>
        public Vector2 position;

        /// <summary>How far it moved since the last frame.</summary>
        public Vector2 deltaPosition;

        /// <summary>Two fingers: the distance between them.</summary>
        public float twoFingerDistance;

        /// <summary>Two fingers: the turn since the last frame in degrees, clockwise positive.</summary>
        public float twistAngle;
    }
}
