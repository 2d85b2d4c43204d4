using System;

namespace UUNI.Utilities
{
    /// <summary>
    /// Float comparisons that treat values closer than a small tolerance as equal.
    /// </summary>
    public static class FloatExtensions
    {
        private const float Tolerance = 1e-6f;

        /// <summary>
        /// True when the two values differ by less than 1e-6, or by less than 1e-6 of the larger
        /// magnitude for values above 1.
        /// </summary>
        public static bool ApproximateEquals(this float value, float other)
        {
            float scale = Math.Max(1f, Math.Max(Math.Abs(value), Math.Abs(other)));
            return Math.Abs(value - other) < Tolerance * scale;
        }

        public static bool GreaterThan(this float value, float other)
        {
            return value > other && !value.ApproximateEquals(other);
        }

        public static bool GreaterThanOrEquals(this float value, float other)
        {
            return value > other || value.ApproximateEquals(other);
        }

        public static bool LessThan(this float value, float other)
        {
            return value < other && !value.ApproximateEquals(other);
        }

        public static bool LessThanOrEquals(this float value, float other)
        {
            return value < other || value.ApproximateEquals(other);
        }
    }
}
