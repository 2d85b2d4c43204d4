using UnityEngine;

namespace Assets.Farm.Scripts.Helper
{
    /// <summary>
    /// A tile size as a vector: as it is, or turned a quarter (x and y swapped) for a building
    /// rotated by 90 or 270 degrees.
    /// </summary>
    public static class PointExtensions
    {
        public static Vector2 ToVector2(this Point point)
        {
            return new Vector2(point.x, point.y);
        }

        public static Vector2 ToVector2Anti(this Point point)
        {
            return new Vector2(point.y, point.x);
        }
    }
}
