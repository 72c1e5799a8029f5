/*
 * Date helpers for converting Unix milliseconds and dropping fractions of a second.
 */
using System;

namespace IXREMEX.ManagementService.DataEntities.Extensions
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Counts milliseconds from 1970-01-01 UTC and returns a UTC value; for example, 1500 gives
        /// 1970-01-01 00:00:01.5.
        /// </summary>
        public static DateTime FromUnixTime(this long milliseconds)
        {
            return UnixEpoch.AddMilliseconds(milliseconds);
        }

        public static DateTime TruncateToSeconds(this DateTime date)
        {
            // Subtracting the remainder of ticks per second drops the fraction and keeps Kind; for
            // example, 12:00:01.75 becomes 12:00:01.
            return new DateTime(date.Ticks - date.Ticks % TimeSpan.TicksPerSecond, date.Kind);
        }
    }
}
