using UnityEngine;

namespace Assets.Farm.Scripts.Helper
{
    /// <summary>
    /// Conversions between the ground plane (x, z), the screen plane (x, y) and 3D points.
    /// </summary>
    public static class VectorExtensions
    {
        /// <summary>
        /// A ground-plane vector (x, y as x, z) lifted to height y.
        /// </summary>
        public static Vector3 AddYAxis(this Vector2 vector, float y)
        {
            return new Vector3(vector.x, y, vector.y);
        }

        /// <summary>
        /// The same point at height y.
        /// </summary>
        public static Vector3 AddYAxis(this Vector3 vector, float y)
        {
            return new Vector3(vector.x, y, vector.z);
        }

        /// <summary>
        /// The point dropped onto the ground plane (height 0).
        /// </summary>
        public static Vector3 IgnoreYAxis(this Vector3 vector)
        {
            return new Vector3(vector.x, 0f, vector.z);
        }

        /// <summary>
        /// A screen-plane vector as a 3D vector with z = 0.
        /// </summary>
        public static Vector3 AddZAxis(this Vector2 vector)
        {
            return new Vector3(vector.x, vector.y, 0f);
        }

        /// <summary>
        /// The x and y of the point, dropping z (e.g. the depth of a screen point).
        /// </summary>
        public static Vector2 IgnoreZAxis(this Vector3 vector)
        {
            return new Vector2(vector.x, vector.y);
        }
    }
}
