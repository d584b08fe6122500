/*
 * Converts between DateTime values and whole milliseconds since 1970-01-01 UTC; fractional
 * milliseconds are truncated toward zero.
 */
using System;

namespace Microsoft.Applications.Telemetry.DataModels
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long ToEpochMillis(this DateTime dateTime)
        {
            // Subtraction ignores DateTimeKind, so a local time is counted as if it were UTC.
            return (long) (dateTime - UnixEpoch).TotalMilliseconds;
        }

        public static DateTime FromEpochMillis(this long epochMillis)
        {
            return UnixEpoch.AddMilliseconds(epochMillis);
        }
    }
}
