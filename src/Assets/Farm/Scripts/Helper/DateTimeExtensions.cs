using System;

namespace Assets.Farm.Scripts.Helper
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// True when the two times are less than one second apart.
        /// </summary>
        public static bool ApproEqual(this DateTime time, DateTime other)
        {
            return Math.Abs((time - other).TotalSeconds) < 1d;
        }

        /// <summary>
        /// Seconds since 1970-01-01 00:00 UTC; a local time is converted to UTC first.
        /// </summary>
        public static double ToUnixTimestamp(this DateTime time)
        {
            DateTime utc = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
            return (utc - UnixEpoch).TotalSeconds;
        }
    }
}
