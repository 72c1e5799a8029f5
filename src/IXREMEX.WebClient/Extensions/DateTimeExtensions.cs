using System;

namespace IXREMEX.WebClient.Extensions
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Milliseconds since the Unix epoch, as the charts read dates.
        /// </summary>
        public static long ToUnixTime(this DateTime date)
        {
            // Unspecified kind counts as local time. Example: 1970-01-01 00:00:01 UTC gives 1000.
            return (long)(date.ToUniversalTime() - UnixEpoch).TotalMilliseconds;
        }
    }
}
