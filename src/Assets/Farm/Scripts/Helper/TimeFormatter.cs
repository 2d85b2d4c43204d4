using System;
using System.Globalization;

namespace Assets.Farm.Scripts.Helper
{
    /// <summary>
    /// Shows a number of seconds as text. Remaining fractions count as a whole second, and negative
    /// values show as zero.
    /// </summary>
    public static class TimeFormatter
    {
        /// <summary>
        /// The two largest units with their letters: "2d 3h", "1h 5m", "4m 20s", "9s".
        /// </summary>
        public static string FormatWithUnit(float seconds)
        {
            int total = WholeSeconds(seconds);
            int days = total / 86400;
            int hours = total % 86400 / 3600;
            int minutes = total % 3600 / 60;
            int secs = total % 60;
            if (days > 0)
            {
                return hours > 0 ? string.Format("{0}d {1}h", days, hours) : string.Format("{0}d", days);
            }
            if (hours > 0)
            {
                return minutes > 0 ? string.Format("{0}h {1}m", hours, minutes) : string.Format("{0}h", hours);
            }
            if (minutes > 0)
            {
                return secs > 0 ? string.Format("{0}m {1}s", minutes, secs) : string.Format("{0}m", minutes);
            }
            return string.Format("{0}s", secs);
        }

        /// <summary>
        /// Minutes and seconds, "mm:ss"; the minutes include whole hours, e.g. "75:02".
        /// </summary>
        public static string FormatWithoutUnit(float seconds)
        {
            int total = WholeSeconds(seconds);
            return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}", total / 60, total % 60);
        }

        /// <summary>
        /// Hours, minutes and seconds, "hh:mm:ss"; the hours include whole days, e.g. "26:00:05".
        /// </summary>
        public static string FormatLongTimeWithoutUnit(this float seconds)
        {
            int total = WholeSeconds(seconds);
            return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", total / 3600, total % 3600 / 60, total % 60);
        }

        private static int WholeSeconds(float seconds)
        {
            if (float.IsNaN(seconds) || seconds <= 0)
            {
                return 0;
            }
            return (int)Math.Min(Math.Ceiling(seconds), int.MaxValue);
        }
    }
}
